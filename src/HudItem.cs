/*
 * A screen-space image drawn from its top-left corner, showing only the Width by Height area from
 * the texture's top-left.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceBattler
{
    class HudItem
    {
        // Properties


        Point position;
        Texture2D texture;
        int width;
        int height;

        public Point Position
        {
            get { return position; }
            set { position = value; }
        }

        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        // Methods
        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 pos = new Vector2(position.X, position.Y);
            Vector2 pivot = Vector2.Zero;

            // Cropping rather than scaling lets a narrower width show fewer tiles, and a width of
            // 0 shows none.
            Rectangle source = new Rectangle(0, 0, width, height);

            spriteBatch.Draw(texture, pos, source, Color.White, 0, pivot, 1, SpriteEffects.None, .5f);
        }
    }
}
