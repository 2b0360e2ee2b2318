/*
 * Holds one board cell: its colour, a facing of 0..3, and the flags State uses to animate it
 * growing, shrinking and falling. The copy constructor takes only colour and direction, so the
 * copy starts grown at size 1.
 */
namespace MeltdownMoon
{
	public class Node {
		public const int DIR_UP=0;
		public const int DIR_LEFT=1;
		public const int DIR_DOWN=2;
		public const int DIR_RIGHT=3;
        public bool shrinking = false;
        public bool shrunk = false;
        public bool growing=false;
         public float fallFar = 0;
         public bool fell=false;
		
		public bool grown=true;
		public float size=1;
        public int direction=0;
        public int colour;

        public Node(int colour) {
			this.colour=colour;
        }

		public Node(int col, int dir) {
			colour=col;
			direction=dir;
		}
		public Node(Node n) {
			direction = n.direction;
			colour = n.colour;
		}
	}
}
