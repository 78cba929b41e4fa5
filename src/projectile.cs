/*
 * A class with only an empty parameterless constructor and no other members.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceBattler
{
    class projectile
    {
        public projectile()
        {
        }
    }


}
