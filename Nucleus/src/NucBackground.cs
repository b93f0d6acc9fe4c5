using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib;

namespace Nucleus
{
    class NucBackground
    {
        Texture2D texture;
        IOscillator osc;
        SpriteBatch spritebatch;
        Rectangle ScreenRect;
        ColorSource[] sources;
        Random rand;

        // width and height of the texture in pixel
        int width, height;

        // two texture buffers. data will be processed in one buffer
        // and then copied to texture from the texture from the other buffer.
        uint[][] pixels;
        int pixelIndex;

        public NucBackground(Game game)
        {
            osc = (IOscillator)game.Services.GetService(typeof(IOscillator));
            rand = new Random();
            spritebatch = ((NucleusGame)game).spritebatch;
            ScreenRect = game.GraphicsDevice.Viewport.Bounds;
            // A 50x30 texture stretched over the screen gives the blurred glow cheaply.
            texture = new Texture2D(game.GraphicsDevice, 50, 30, false, SurfaceFormat.Color);

            // allocate buffer memory accordingly to your texture's width and height
            width = texture.Width;
            height = texture.Height;
            pixels = new uint[2][];
            pixels[0] = new uint[width * height];
            pixels[1] = new uint[width * height];

            // ColorSource is a value type, so the array slots are filled in place by Initialize.
            sources = new ColorSource[150];
        }

        public void Initialize()
        {
            // Handlers are removed before they are added, so repeated calls subscribe them once.
            osc.BounceZero -= OnZero;
            osc.BounceZero += OnZero;
            osc.BounceOne -= OnOne;
            osc.BounceOne += OnOne;

            // give each color source a dark blue color and a random location,
            // alternating between sine and cosine pulsing
            for (int i = 0; i < sources.Length; i++)
            {
                // Sources are split by index parity: even ones pulse with Sin and move on
                // BounceOne, odd ones pulse with Cos and move on BounceZero.
                sources[i].color = new Color(0, 0, 64);
                sources[i].location = new Point(rand.Next(0, width), rand.Next(0, height));

                if (i % 2 == 0)
                    sources[i].sin = true;
                else
                    sources[i].sin = false;
            }

            for (int i = 0; i < pixels[0].Length; i++)
            {
                pixels[0][i] = Color.Black.PackedValue;
                pixels[1][i] = Color.Black.PackedValue;
            }

            // set the texture to the first buffer
            pixelIndex = 0;
            texture.SetData<uint>(pixels[pixelIndex]);
        }

        public void OnZero()
        {
            // Only sources in the Cos half move here, so half the sources relocate on each bounce.
            for (int i = 1; i < sources.Length; i += 2)
            {
                sources[i].location = new Point(rand.Next(0, width), rand.Next(0, height));
            }
        }

        public void OnOne()
        {
            for (int i = 0; i < sources.Length; i += 2)
            {
                sources[i].location = new Point(rand.Next(0, width), rand.Next(0, height));
            }
        }

        public void Update(GameTime time)
        {
            // swap buffers. currently texture is mapped to pixels[pixelIndex].
            // if we write directly into this array, directX will be with high probability
            // still reading from it when you update the texture. this causes stalls, as
            // directX must wait with the update of the texture until it is done reading.
            // this can be circumvented by maintaining two buffers, and copying data from
            // only one buffer to the texture.
            int oldIndex = pixelIndex;
            // The index alternates 0,1,0,... each frame; the old buffer is read and the new one
            // written and uploaded.
            pixelIndex = (pixelIndex + 1) % 2;

            Color newcolor = Color.Black;

            // set the color source cells to their pulsing color
            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i].sin)
                {
                    pixels[oldIndex][sources[i].location.Y * width + sources[i].location.X] =
                        Color.Lerp(sources[i].color, Color.Black, osc.Sin()).PackedValue;
                }
                else
                {
                    pixels[oldIndex][sources[i].location.Y * width + sources[i].location.X] =
                        Color.Lerp(sources[i].color, Color.Black, osc.Cos()).PackedValue;
                    
                }
            }

            // perform color diffusion on buffer 1 and write the result to buffer 2
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    newcolor.PackedValue = pixels[oldIndex][y * width + x];
                    // Neighbours that are off the grid stay at zero and are excluded from the
                    // count, so edges do not darken.
                    Color left = new Color(0, 0, 0, 0);
                    Color right = new Color(0, 0, 0, 0);
                    Color up = new Color(0, 0, 0, 0);
                    Color down = new Color(0, 0, 0, 0);
                    // The centre cell always counts; edge and corner cells average over 3 or 4
                    // values rather than 5.
                    int count = 1;

                    if (y > 0)
                    {
                        up.PackedValue += pixels[oldIndex][(y - 1) * width + x];
                        count++;
                    }
                    if (y < height - 1)
                    {
                        down.PackedValue += pixels[oldIndex][(y + 1) * width + x];
                        count++;
                    }
                    if (x > 0)
                    {
                        left.PackedValue += pixels[oldIndex][y * width + (x - 1)];
                        count++;
                    }
                    if (x < width - 1)
                    {
                        right.PackedValue += pixels[oldIndex][y * width + (x + 1)];
                        count++;
                    }

                    // Each channel is an integer mean, e.g. 64, 0, 0, 64 and 0 over count 5 gives
                    // 25; the truncation makes colour slowly decay.
                    newcolor.R = (byte)((newcolor.R + up.R + down.R + left.R + right.R) / count);
                    newcolor.G = (byte)((newcolor.G + up.G + down.G + left.G + right.G) / count);
                    newcolor.B = (byte)((newcolor.B + up.B + down.B + left.B + right.B) / count);

                    pixels[pixelIndex][y * width + x] = newcolor.PackedValue;
                }
            }

            // set texture to buffer 2, which has not been used yet. hence, it can be updated without
            // stalls.
            texture.SetData<uint>(pixels[pixelIndex]);
        }

        public void Draw(GameTime time)
        {
            // draw the texture onto the screen, using the spritebatch,
            // and you are done.
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            spritebatch.Draw(texture, ScreenRect, Color.White);
            spritebatch.End();
        }
    }
}
