/*
 * Draws one slab through one of two shared renderers chosen at random when the slab is made; once
 * pressed, its lights turn white and its blend factor rises 0.02 per render toward 1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using GameGlobals;

namespace AvatarBoom.Screens
{
    // This class is responsible for rendering the tile slabs and their animations
    public class Slab
    {
        private BoomScreen screen;
        private Vector3 position;
        public int textureIndex = 0;
        private float blendFactor = 0.0f;
        public bool pressed = false;

        public Slab(BoomScreen screen, Vector3 position)
        {
            this.screen = screen;
            this.position = position;
            // Random.Next(2) + 1 gives 1 or 2, and Render subtracts 1 to pick renderer 0 or 1.
            textureIndex = GameGlobals.Globals.Instance.Random.Next(2) + 1;
        }

        public void Render()
        {
            screen.slabModelRenderers[this.textureIndex - 1].position = position;
            if (pressed)
            {
                if (blendFactor < 1.0f)
                {
                    blendFactor += 0.02f;
                }
                screen.slabModelRenderers[this.textureIndex - 1].ambientColorParameter.SetValue(Color.White.ToVector4());
                screen.slabModelRenderers[this.textureIndex - 1].lightColorParameter.SetValue(Color.White.ToVector4());
            }
            // Set on every render because the renderer is shared, so one slab's blend never
            // carries over to another.
            screen.slabModelRenderers[this.textureIndex - 1].blendFactor = blendFactor;
            screen.slabModelRenderers[this.textureIndex - 1].Render();
        }
    }
}
