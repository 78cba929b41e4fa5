/*
 * GameItem subtype used as the falling enemy target, adding one private integer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceBattler
{
    class baddie : GameItem
    {
        int life;
    }
}
