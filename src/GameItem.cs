/*
 * A tinted, scaled sprite with integer position and velocity, drawn centred on its texture's
 * middle. Plain items move by Velocity on each Update(); items built with a Random act as star
 * streaks that wait, fall, and respawn above the screen.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceBattler
{
    class GameItem
    {
        Point position;
        Point velocity;
        Texture2D texture;
        Color drawingColor;
        Vector2 scaling;
        int amount;
        int lifeamount;



        const int SCREEN_HEIGHT = 480;
        public Vector2 Scaling
        {
            get { return scaling; }
            set { scaling = value; }
        }
        public Color DrawingColor
        {
            get { return drawingColor; }
            set { drawingColor = value; }
        }

        public Point Position
        {
            get { return position; }
            set { position = value; }
        }

        public Point Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        /// <summary>
        /// Half the texture size, so a Texture must be set before Origin is read or the item is
        /// drawn.
        /// </summary>
        public Point Origin
        {
            get { return new Point(texture.Width / 2, texture.Height / 2); }
        }

        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        public GameItem()
        {
            drawingColor = Color.White;
            // Without this the default Vector2 scale of zero would draw nothing.
            scaling = new Vector2(1);
        }

        public GameItem(Random randy)
        {
            resetter(randy);
        }

        /// <summary>
        /// A speed of 1 to 19 pixels per frame also sets the vertical stretch, so faster streaks
        /// are longer; each starts 3 pixels per speed unit above the top, at X 1 to 639, and waits
        /// 1 to 449 frames.
        /// </summary>
        void resetter(Random randy)
        {
            amount = randy.Next(1, 20);
            velocity.Y = amount;
            scaling = new Vector2(1, amount);
            drawingColor = new Color(126, 126, 126);
            position.X = randy.Next(1, 640);
            position.Y = -(amount * 3);
            lifeamount = randy.Next(1, 450);
        }

        public void Update()
        {
            position = new Point(position.X + velocity.X, position.Y + velocity.Y);
        }

        public void Update(Random randy)
        {

            // Below y 490 a streak respawns; otherwise it first counts down its wait, then falls.
            if (position.Y > 490)
            {
                resetter(randy);
            }
            else
                if (lifeamount > 0)
                {
                    lifeamount -= 1;
                }
                else
                    position = new Point(position.X + velocity.X, position.Y + velocity.Y);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 pos = new Vector2(position.X, position.Y);
            Vector2 pivot = new Vector2(Origin.X, Origin.Y);

            spriteBatch.Draw(texture, pos, null, drawingColor, 0, pivot, scaling, SpriteEffects.None, 0.5f);
        }

    }
}
