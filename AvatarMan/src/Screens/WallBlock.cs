/*
 * Renders one wall cell through the screen's single blockModelRenderer, which every block reuses
 * by setting its own position and blend factor before each Render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarBoom.Utils;
using GameGlobals;

namespace AvatarBoom.Screens
{
    public class WallBlock : MapSquare
    {
        #region Members

        private BoomScreen screen;

        private Vector3 position;
        private float blendFactor;

        #endregion

        #region Constructors

        public WallBlock(BoomScreen screen, Vector3 position)
        {
            this.screen = screen;
            this.position = position;
        }

        #endregion

        #region Game Operations

        public override void Update(GameTime gameTime)
        {
        }

        public override void Render()
        {
            screen.blockModelRenderer.position = position;

            // Once pressed, the blend factor climbs 0.02 per render, reaching 1 after about 50
            // draws, and the lights are set to white; since it grows in Render rather than Update,
            // the ramp follows drawn frames.
            if (Pressed)
            {
                if (blendFactor < 1.0f)
                {
                    blendFactor += .02f;
                }
                screen.blockModelRenderer.ambientColorParameter.SetValue(Color.White.ToVector4());
                screen.blockModelRenderer.lightColorParameter.SetValue(Color.White.ToVector4());
            }

            screen.blockModelRenderer.blendFactor = blendFactor;
            screen.blockModelRenderer.Render();
        }
        #endregion
    }
}
