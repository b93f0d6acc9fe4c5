using Microsoft.Xna.Framework;

namespace GameLib.Camera
{
    /// <summary>
    /// Orthographic 2D camera; every settable property rebuilds the projection and draw transform.
    /// </summary>
    public class Camera2D : GameComponent,ICamera2D
    {
        Vector2 size;
        Vector2 pos;
        float scale;
        Matrix proj;
        Matrix drawTrans;
        bool flipY;

        Matrix ICamera2D.View
        {
            get { return Matrix.Identity; }
        }

        Matrix ICamera2D.Projection
        {
            get { return proj; }
        }

        Matrix ICamera2D.DrawTransform
        {
            get { return drawTrans; }
        }

        Vector2 ICamera2D.Size
        {
            get { return size; }
            set
            {
                size = value;
                UpdateCameraProj();
            }
        }

        float ICamera2D.Scale
        {
            get { return scale; }
            set
            {
                scale = value;
                UpdateCameraProj();
                
            }
        }

        Vector2 ICamera2D.Position
        {
            get { return pos; }
            set
            {
                pos = value;
                UpdateCameraProj();
            }
        }

        bool ICamera2D.FlipY
        {
            set
            {
                flipY = value;
                UpdateCameraProj();
            }
        }

        /// <summary>
        /// Creates a new camera object.
        /// </summary>
        /// <param name="game">The game class</param>
        /// <param name="width">The width of the camera's area</param>
        /// <param name="height">THe height of the camera's area</param>
        /// <param name="IsComponent">Whether this should be added as a component, or needs to be updated manually</param>
        public Camera2D(Game game, float width, float height, bool IsComponent)
            : base(game)
        {

            // Registering as the ICamera2D service fails if another camera already registered one.
            if (IsComponent)
            {
                game.Components.Add(this);
                game.Services.AddService(typeof(ICamera2D), this);
            }

            size = new Vector2(width, height);
            pos = Vector2.Zero;
            scale = 1f;
            proj = Matrix.CreateOrthographicOffCenter(-width / 2, width / 2, height / 2, -height / 2, 0, 1);
            // Until a property is set, these initial matrices stay in use; they are the ones
            // UpdateCameraProj builds for position zero, scale 1 and no flip.
            drawTrans = Matrix.CreateTranslation(width / 2, height / 2, 0);
            flipY = false;
        }

        private void UpdateCameraProj()
        {
            if (flipY)
            {
                // Moves the position to the origin, scales with Y inverted, then centres on the
                // screen. Example: size 800x600 moves the origin to (400, 300).
                drawTrans = Matrix.CreateTranslation(-pos.X, -pos.Y, 0) * Matrix.CreateScale(scale, -scale, scale) * Matrix.CreateTranslation(new Vector3((this.size / 2), 0));
                // The visible world width is size divided by scale: width 800 at scale 2 spans
                // pos.X ± 200.
                proj = Matrix.CreateOrthographicOffCenter(pos.X - size.X / 2 / scale, pos.X + size.X / 2 / scale, pos.Y - size.Y / 2 / scale, pos.Y + size.Y / 2 / scale, 0, 1);
            }
            else
            {
                drawTrans = Matrix.CreateTranslation(-pos.X, -pos.Y, 0) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(new Vector3((this.size / 2), 0));
                // Top and bottom are passed in swapped order compared with the flipped case, so
                // world Y grows downward here.
                proj = Matrix.CreateOrthographicOffCenter(pos.X - size.X / 2 / scale, pos.X + size.X / 2 / scale, pos.Y + size.Y / 2 / scale, pos.Y - size.Y / 2 / scale, 0, 1);
            }
        }
    }
}
