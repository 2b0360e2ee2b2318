/*
 * A moving on-screen object tagged with one of the TYPE_ codes. randomiseLocation places it just
 * above the top edge with a random size, speed and spin. update is then called once per frame to
 * move, age, slow and shrink it, and returns true once the object should be dropped.
 */
using System;
using System.Security.Cryptography;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core.Input;
using static Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;


namespace MeltdownMoon
{
	public class Character
	{
		public static int TYPE_BAD=0;
		public static int TYPE_SMOKE=1;
		public static int TYPE_FIRE=2;
		public static int TYPE_COMBO=3;
		public static int TYPE_LEVEL=4;
		public static int TYPE_BONUS=5;
		public static int TYPE_STAR=6;
		public static int TYPE_SHIELD=7;
        public static int TYPE_EXPLODE = 8;

		public int health;
		public int type;
		public int age;
		public int shrink;
		public int decay=0;
		public float rotation=0;
		public float rotspeed=0;
		public Rectangle locSize;
		public Vector2 speed = new Vector2();

		private static RandGenerator r = new RandGenerator((uint)0);

		public Character (int type)
		{
			locSize = new Rectangle (0, 0, 100, 100);
			health = 100;
			this.type=type;
		}

		/// <summary>
		/// A sizes of 0 becomes 1. Size falls in sizes..2*sizes-1, so sizes 64 gives 64..127. Each
		/// speed falls in 1..sizes/8, and it is always 1 when sizes is below 8. X falls in
		/// -w/2..w/2-1, and Y is set from the previous height.
		/// </summary>
		public void randomiseLocation(int w, int h, int sizes) {
			if(sizes==0) {
				sizes=1;
			}
			int size = r.Random.Next(sizes)+sizes;
			locSize = new Rectangle (r.Random.Next(w)-w/2,0-locSize.Height,size,size);
			speed.X=r.Random.Next(sizes/8)+1;
			speed.Y=r.Random.Next(sizes/8)+1;
			rotspeed=r.NextFloat(0,0.125f);
        }
		
		/// <summary>
		/// Returns true once the object has shrunk away, is older than 1000 frames, or is more than
		/// three of its own sizes past the right or bottom edge.
		/// </summary>
		public bool update(int w, int h) {
			locSize.Y=locSize.Y+(int)speed.X;
			locSize.X=locSize.X+(int)speed.Y;
			age++;
			rotation+=rotspeed;
			if(decay==1) {
                // Decay pulls each speed 0.02 toward zero per frame; the int casts above stop
                // motion once a speed is below 1.
                if (speed.X > 0f) { speed.X = speed.X - 0.02f; }
                if (speed.X < 0f) { speed.X = speed.X + 0.02f; }
                if (speed.Y > 0f) { speed.Y = speed.Y - 0.02f; }
                if (speed.Y < 0f) { speed.Y = speed.Y + 0.02f; }
			}
			if(shrink==1) {
				if(locSize.Width > 0) {
					locSize.Width-=2;
				}
				if(locSize.Height > 0) {
					locSize.Height-=2;
				}
				if ((locSize.Width<=0) || (locSize.Height<=0)){
					return true;
				}
			}
			if(locSize.X>w+(locSize.Width*3)) {
				return true;
			}
			if((age>1000)||(locSize.Y>(h+(locSize.Height*3)))) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// When the object is larger than the area, the later checks win and the coordinate ends at
		/// 0.
		/// </summary>
		public void bound(int width,int height){
			if(locSize.X>(width-locSize.Width)) {
				locSize.X=width-locSize.Width;
			}
			if(locSize.Y>(height-locSize.Height)) {
				locSize.Y=height-locSize.Height;
			}
			if(locSize.X<0f) {
				locSize.X=0f;
			}
			if(locSize.Y<0f) {
				locSize.Y=0f;
			}
		}
	}
}
