/*
 * Map cells share a Pressed flag and per-frame Update and Render. Floor draws one tile through the
 * screen's shared renderer for its type, fading its blend factor toward 1 once pressed. The first
 * press borrows a FloorAnimation from the screen's cache, and Update returns it when the animation
 * finishes; RenderFloorAnimation draws it meanwhile. RenderCurrent draws a spinning, bobbing
 * marker above the tile.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarBoom.Screens
{
    public abstract class MapSquare
    {
        private bool pressed = false;

        /// <summary>
        /// Virtual so a subclass can react when a cell becomes pressed.
        /// </summary>
        public virtual bool Pressed
        {
            get { return pressed; }
            set { pressed = value; }
        }

        public abstract void Update(GameTime gameTime);
        public abstract void Render();
    }

    // This class is responsible for rendering the floor and its animations
    public class Floor : MapSquare
    {
        private BoomScreen screen;
        private Microsoft.Xna.Framework.Vector3 position;
        private float blendFactor = 0.0f;
        private int gridLine;
        private int gridCol;
        private int type;
        private float rotationY = 0.0f;
        private float positionY = 0.0f;
        private bool goingUp = true;
        private FloorAnimation floorAnimation;

        public override bool Pressed
        {
            get { return base.Pressed; }
            set
            {
                // Only a change from unpressed to pressed takes an animation, so pressing again
                // does not take a second one. The cache must hold one then, as Queue.Dequeue
                // throws on an empty queue.
                if (value && !Pressed)
                {
                    floorAnimation = screen.floorAnimationCache.Dequeue();
                    floorAnimation.Initialize(gridLine, gridCol);
                }
                base.Pressed = value;
            }
        }

        public Floor(BoomScreen screen, Microsoft.Xna.Framework.Vector3 position, int gridLine, int gridCol, int type)
        {
            this.screen = screen;
            this.position = position;
            this.gridLine = gridLine;
            this.gridCol = gridCol;
            this.type = type;
        }

        public override void Update(GameTime gameTime)
        {
            if (Pressed)
            {
                if (floorAnimation != null)
                {
                    // A false result from Update means the animation is done: it goes back to the
                    // cache for reuse, and clearing the field stops RenderFloorAnimation drawing
                    // it.
                    if (!floorAnimation.Update(gameTime))
                    {
                        screen.floorAnimationCache.Enqueue(floorAnimation);
                        floorAnimation = null;
                    }
                }
            }
        }

        public override void Render()
        {
            // Renderers are shared by every floor of a type, so position and blend factor are set
            // before each Render.
            screen.floorModelRenderers[type].position = position;
            if (Pressed)
            {
                if (blendFactor < 1.0f)
                {
                    // Blend rises 0.02 per render once pressed, reaching 1 after about 50 renders;
                    // it is not clamped and can end slightly above 1.
                    blendFactor += 0.02f;
                }
                screen.floorModelRenderers[type].lightColorParameter.SetValue(Color.White.ToVector4());
                screen.floorModelRenderers[type].ambientColorParameter.SetValue(Color.White.ToVector4());
                screen.floorModelRenderers[type].lightColorParameter.SetValue(Color.White.ToVector4());
            }
            // Set even when unpressed, so a shared renderer never keeps the previous tile's blend.
            screen.floorModelRenderers[type].blendFactor = blendFactor;
            screen.floorModelRenderers[type].Render();
        }

        public void RenderFloorAnimation()
        {
            if (floorAnimation != null)
            {
                floorAnimation.Render();
            }
        }

        /// <summary>
        /// Draws the current-cell marker with alpha blending enabled, using the "CurrentFloorEnemy"
        /// texture for an enemy and "CurrentFloor" otherwise.
        /// </summary>
        public void RenderCurrent(bool isEnemy)
        {
            screen.game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            screen.game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            screen.game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            screen.RenderModelSimple(GameGlobals.Globals.Instance.Models["Floor"],
                                         GameGlobals.Globals.Instance.Textures["CurrentFloor" + (isEnemy ? "Enemy" : "")].texture,
                                         new Vector3(position.X, position.Y + positionY, position.Z),
                                         0.4f,
                                         0.0f,
                                         rotationY,
                                         0.0f,
                                         1.0f);

            // Spins 0.05 radians per call and wraps to 0 at 2π, about 126 calls per turn.
            rotationY += 0.05f;
            if (rotationY >= MathHelper.TwoPi)
            {
                rotationY = 0.0f;
            }

            // Bobs between about 0.5 and 10 in steps of 0.1, roughly 95 calls each way, flipping
            // direction at each end.
            if (goingUp)
            {
                positionY += 0.1f;
                if (positionY > 10)
                {
                    goingUp = !goingUp;
                }
            }
            else
            {
                positionY -= 0.1f;
                if (positionY < 0.5f)
                {
                    goingUp = !goingUp;
                }
            }
        }
    }
}
