using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using GameLib;
using GameLib.GameState;

namespace Nucleus
{
    // Represents the animated circles around the nucleus.
    // One copy of this component may represent all 4 rings.
    class NucRings : DrawableGameComponent
    {
        // Spritebatch to draw textures with
        private SpriteBatch spritebatch;

        // Textures to display
        private Texture2D ringTex;
        private Texture2D connTex;

        // Oscillator that animates the counterrotating segment of the rings
        private IOscillator osc;

        // State for the rings and connections
        public float Rot;
        private Color baseColor;
        private Color brightColor;

        // All the things in the orb rings.
        // rings consist of 4 rows of eight possible orb "spaces".
        // Each space is where an open orb can be set, marking it as used.
        // FindClosestTo() is used to target new orbs into the nucleus,
        // as well as find free spaces.
        private float Scale = 1f;
        private OrbConnection curritem;
        private NucRingSpace[][] SpaceArray;
        private OrbManager orbs;

        public NucRings(Game game)
            : base(game)
        {
            SpaceArray = new NucRingSpace[4][];

            baseColor = new Color(32, 32, 32);
            brightColor = Color.White;

            // Grab the Oscillator from the services provided to the game
            osc = (IOscillator)(Game.Services.GetService(typeof(IOscillator)));

            int rad = 0; // radius we're working through
            float startangle = 0; // Starting angle for each space in a ring.
            int numspaces = 0; // Number of spaces in a ring
            for(int i = 0; i < 4; i++) // moving "outward" through the rings, starting with index 0...
            {
                // Create a new ring of spaces
                SpaceArray[i] = new NucRingSpace[8];

                // Radii are 35, 70 and 105; the fourth ring is not moved out, so rings 2 and 3
                // share radius 105 and differ only by their start angle.
                if(i < 3)
                    rad += 35; // Distance between rings

                // Set some of the values for the orb in this row
                if(i == 0)
                {
                    startangle = 0; // base
                    numspaces = 4; // inner
                }
                else if(i == 2)
                {
                    startangle = MathHelper.PiOver4; // north
                    numspaces = 4; // outer (guide)
                }
                else
                {
                    if(i == 1)
                        numspaces = 7; // middle
                    else if(i == 3)
                        numspaces = 3; // outer

                    // All other rings except outer (guide) start here
                    startangle = MathHelper.PiOver4 / 2;
                }

                // Runs 8 times for each ring
                for(int j = 0; j < 8; j++)
                {
                    // All rings advance the same angle
                    startangle += MathHelper.PiOver4;

                    // Create a new space at the position below, with Pos set to the position in the
                    // m3matrix and position Pos.
                    SpaceArray[i][j] = new NucRingSpace(Vector2.Transform(new Vector2(rad, 0), Matrix.CreateRotationZ(startangle)), numspaces);

                    // Create a set of rules for each connection in the spaces in each of the four rings.
                    switch (i)
                    {
                        case 0: // "Base" ring

                            // Connection 0: same ring, one space counterclockwise
                            SpaceArray[i][j].connections[0].StartSpace = new Point(i, j);
                            // Adding 8 before the modulo keeps the index non-negative: for j = 0
                            // this gives 7, not -1.
                            SpaceArray[i][j].connections[0].EndSpace = new Point(i, (j - 1 + 8) % 8);

                            // Connection 1: same ring, one space clockwise
                            SpaceArray[i][j].connections[1].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[1].EndSpace = new Point(i, (j + 1) % 8);

                            // Connection 2: outer ring, further away
                            SpaceArray[i][j].connections[2].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[2].EndSpace = new Point(i + 1, j);

                            // Connection 3: outer ring, one closer and one space clockwise
                            SpaceArray[i][j].connections[3].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[3].EndSpace = new Point(i + 1, (j - 1 + 8) % 8);
                            break;

                        case 1: // "Player" ring

                            // Connection 0: same ring, one space counterclockwise
                            SpaceArray[i][j].connections[0].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[0].EndSpace = new Point(i, (j - 1 + 8) % 8);

                            // Connection 1: same ring, one space clockwise
                            SpaceArray[i][j].connections[1].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[1].EndSpace = new Point(i, (j + 1) % 8);

                            // Connection 2: base ring, one space counterclockwise
                            SpaceArray[i][j].connections[2].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[2].EndSpace = new Point(i - 1, (j + 1) % 8);

                            // Connection 3: base ring
                            SpaceArray[i][j].connections[3].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[3].EndSpace = new Point(i - 1, j);

                            // Connection 4: further layer
                            SpaceArray[i][j].connections[4].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[4].EndSpace = new Point(i + 1, j);

                            // Connection 5: further further layer
                            SpaceArray[i][j].connections[5].StartSpace = new Point(i, j);
                            // Connection 5 reaches two rings out, to ring 3.
                            SpaceArray[i][j].connections[5].EndSpace = new Point(i + 2, j);

                            // Connection 6: further layer, one space clockwise
                            SpaceArray[i][j].connections[6].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[6].EndSpace = new Point(i + 1, (j - 1 + 8) % 8);
                            break;

                        case 2: // "Pink" ring

                            // Connection 0: further layer
                            SpaceArray[i][j].connections[0].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[0].EndSpace = new Point(i + 1, j);

                            // Connection 1: further layer, one space clockwise
                            SpaceArray[i][j].connections[1].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[1].EndSpace = new Point(i + 1, (j + 1) % 8);

                            // Connection 2: player layer, one closer and counterclockwise
                            SpaceArray[i][j].connections[2].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[2].EndSpace = new Point(i - 1, (j + 1) % 8);

                            // Connection 3: player layer
                            SpaceArray[i][j].connections[3].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[3].EndSpace = new Point(i - 1, j);
                            break;

                        case 3: // "Guide" ring

                            // Connection 0: pink ring, one space counterclockwise
                            SpaceArray[i][j].connections[0].StartSpace = new Point(i, j);
                            // Unlike the other rings, 8 is not added here, so for j = 0 the end
                            // index is -1; GetSpaceOrb then treats the end as empty and the
                            // connection stays inactive.
                            SpaceArray[i][j].connections[0].EndSpace = new Point(i - 1, (j - 1) % 8);

                            // Connection 1: pink ring
                            SpaceArray[i][j].connections[1].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[1].EndSpace = new Point(i - 1, j);

                            // Connection 2: player ring
                            SpaceArray[i][j].connections[2].StartSpace = new Point(i, j);
                            SpaceArray[i][j].connections[2].EndSpace = new Point(i - 2, j);
                            break;
                    }
                }
            }
        }

        // Sets properties on the NucRings
        // Rings start facing east, with all the anchored orbs unset (-1)
        public override void Initialize()
        {
            Rot = 0;

            for (int ring = 0; ring < 4; ring++)
            {
                for (int space = 0; space < 8; space++)
                {
                    // Set all anchors to -1
                    SpaceArray[ring][space].anchoredOrb = -1;
                }
            }
        }

        // Loads content, as it should be able to
        public void LoadContent()
        {
            // Set up texture
            ringTex = Game.Content.Load<Texture2D>("nucRings");
            connTex = Game.Content.Load<Texture2D>("connection");

            // Grab the spritebatch out of NucleusGame.cs
            this.spritebatch = ((NucleusGame)Game).spritebatch;

            base.LoadContent();
        }

        /// <summary>
        /// (no dumb default value getter)
        /// OrbManager getter/setter
        /// </summary>
        public OrbManager OrbM
        {
            set { this.orbs = value; }
        }

        // Gets the drawing location of an orb within the rings.
        public Vector2 GetSpaceLocation(Point index)
        {
            return TransformForScreen(SpaceArray[index.X][index.Y].Pos);
        }

        // Index of an orb in a specific space
        public int GetSpaceOrb(Point index)
        {
            // this can happen
            if (index.X == -1 || index.Y == -1)
                return -1;

            return SpaceArray[index.X][index.Y].anchoredOrb;
        }

        // Update state for the orb rings, including colors of
        // connections between orb spaces.
        public override void Update(GameTime time)
        {
            // rotate ring system by previously determined rotation amount
            // this applies when the player drags across the screen ("Tapping")
            Rot += ((NucleusGame)Game).nucInput.rotDelta;

            // Keep within an arbitrary -2pi/2pi boundary
            if (Rot > 2 * Math.PI)
            {
                Rot -= MathHelper.TwoPi;
            }
            else if (Rot < -2 * Math.PI)
            {
                Rot += MathHelper.TwoPi;
            }

            // revise spotted orb connections here
            for (int ring = 0; ring < 4; ring++)
            {
                for (int space = 0; space < 8; space++)
                {
                    // Animate between sprites in the sprite-sheet by advancing the Frame each update.
                    // This value is reset to zero after animation is finished (last frame has been reached)
                    for (int i = 0; i < SpaceArray[ring][space].connections.Length; i++)
                    {
                        // OrbConnection is assigned by reference into curritem, so changes to
                        // Frame and State below land in the array only if OrbConnection is a
                        // class.
                        curritem = SpaceArray[ring][space].connections[i];
                        if (curritem.State == OrbConnection.ConnState.Active)
                        {
                            // Animate
                            curritem.Frame = (curritem.Frame + 1) % 4;
                        }

                        // Set whether the connection works
                        if (GetSpaceOrb(curritem.StartSpace) == -1 || GetSpaceOrb(curritem.EndSpace) == -1)
                        {
                            curritem.State = OrbConnection.ConnState.Inactive;
                        }
                        else if (OrbManager.CompareOrbs(orbs.GetOrbAt(GetSpaceOrb(curritem.StartSpace)), orbs.GetOrbAt(GetSpaceOrb(curritem.EndSpace))))
                        {
                            curritem.State = OrbConnection.ConnState.Active;
                        }
                        else
                        {
                            curritem.State = OrbConnection.ConnState.Inactive;
                        }
                    }

                    // If this orb does not properly TRACE to the space it claims to be anchored to,
                    // remove its anchor.
                    // Bad orbs are revised before bad anchors so if this happens the orb is probably bad.
                    // This might become inaccurate if an orb moving to a free space jitters between
                    // two rings without being anchored at all.
                    // This caused a bug at one point, where orbs would not stop being anchored
                    // after they disappeared. That bug is corrected but this is kept here to verify
                    // in the future.
                    if (SpaceArray[ring][space].anchoredOrb != -1)
                        if (orbs.GetOrbAt(SpaceArray[ring][space].anchoredOrb).anchor != new Point(ring, space))
                            SpaceArray[ring][space].anchoredOrb = -1;
                }
            }
        }

        /// <summary>
        /// Draw the nucleus over the background.
        /// </summary>
        /// <param name="time">estimated time spent while building last frame.</param>
        public override void Draw(GameTime time)
        {
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            // Two copies of the nucleus are drawn over the background.
            // One is dim and the other is "breathing".
            spritebatch.Draw(ringTex, new Vector2(400, 240), null, baseColor, Rot, new Vector2(ringTex.Width / 2, ringTex.Height / 2), Scale, SpriteEffects.None, 0);
            // The second copy is lerped between dim and bright by the oscillator, so the rings
            // pulse while the dim copy keeps a floor of brightness.
            spritebatch.Draw(ringTex, new Vector2(400, 240), null, Color.Lerp(baseColor, brightColor, osc.Sin()), Rot, new Vector2(ringTex.Width / 2, ringTex.Height / 2), Scale, SpriteEffects.None, 0);

            // Draw "Active" connections
            for(int ring = 0; ring < 4; ring++) // moving "outward" through the rings, starting with index 0...
            {
                for(int space = 0; space < 8; space++)
                {
                    for(int conn = 0; conn < SpaceArray[ring][space].connections.Length; conn++)
                    {
                        if (SpaceArray[ring][space].connections[conn].State == OrbConnection.ConnState.Active) // draw active connection
                        {
                            curritem = SpaceArray[ring][space].connections[conn];
                            Rectangle rec = new Rectangle(0, curritem.Frame * 64, 64, 64);

                            // Get distance to be drawn
                            Vector2 diff = GetSpaceLocation(curritem.EndSpace) - GetSpaceLocation(curritem.StartSpace);
                            // Get angle to be drawn
                            float ConnectionRotation = (float)Math.Atan2(diff.Y, diff.X);
                            // Distance, times some fraction of the maximum frame in the texture
                            Vector2 StretchTo = new Vector2(diff.Length() / (connTex.Width), 20 / (connTex.Height / 4.0f));

                            // Promote the color of this connection from super dim!
                            Color color = orbs.GetOrbAt(GetSpaceOrb(curritem.StartSpace)).color;
                            // Each channel below 255 is raised or lowered to exactly 128, so only
                            // full channels stay full: pure red becomes (255, 128, 128).
                            if (color.R < 255) color.R = 128;
                            if (color.G < 255) color.G = 128;
                            if (color.B < 255) color.B = 128;

                            // Draw it, with color the color of the source orb.
                            // Stretch to length, rotate to angle
                            spritebatch.Draw(connTex, GetSpaceLocation(curritem.StartSpace), rec, color, ConnectionRotation, new Vector2(0, connTex.Height / 4f / 2f), StretchTo, SpriteEffects.None, 0);
                        }
                    }
                }
            }

            spritebatch.End();
            
        }

        // Set anchored orb on the rings given a ring and its position within the ring
        public void SetAnchored(Point index, int orb)
        {
            SpaceArray[index.X][index.Y].anchoredOrb = orb;
        }

        // Find the closest space, where an orb can be anchored.
        // This considers only spaces in the two outermost rings.
        // Used primarily for tap input (placing orbs in the nucleus).
        public Point FindClosestTo(Vector2 point)
        {
            Point ret = new Point(0, 0);
            float max = 10000; // Big number ~= infinity

            for(int i = 0; i < 8; i++)
            {
                float dist = Vector2.Distance(point, this.TransformForScreen(SpaceArray[2][i].Pos));
                if(dist < max)
                {
                    ret.X = 2;
                    ret.Y = i;
                    max = dist;
                }
            }

            for(int i = 0; i < 8; i++)
            {
                float dist = Vector2.Distance(point, this.TransformForScreen(SpaceArray[3][i].Pos));
                if(dist < max)
                {
                    ret.X = 3;
                    ret.Y = i;
                    max = dist;
                }
            }

            return ret;
        }

        /// <summary>
        /// Transforms a position on screen with the matrix needed to
        /// draw with the rings rotation applied.
        /// </summary>
        /// <param name="position">Position to transform</param>
        /// <returns></returns>
        private Vector2 TransformForScreen(Vector2 position)
        {
            // Rings rotate about the screen point (400, 240), the same centre used to draw the
            // ring texture.
            Matrix m3matrix = Matrix.CreateRotationZ(Rot) * Matrix.CreateTranslation(400, 240, 0);
            return Vector2.Transform(position, m3matrix);
        }

        /// <summary>
        /// Writes Rot then 32 anchors, one value per line, ring by ring; LoadState must read in the
        /// same order.
        /// </summary>
        public void SaveState(StreamWriter file)
        {
            file.WriteLine(Rot);

            for(int ring = 0; ring < 4; ring++) // moving "outward" through the rings, starting with index 0...
            {
                for(int space = 0; space < 8; space++)
                {
                    file.WriteLine(SpaceArray[ring][space].anchoredOrb);
                }
            }
        }

        public void LoadState(StreamReader file)
        {
            // Convert uses the current culture, so a file saved under one decimal separator may
            // fail to load under another. Too few lines make ReadLine return null and throw.
            Rot = (float)Convert.ToDouble(file.ReadLine().Trim());

            for(int ring = 0; ring < 4; ring++) // moving "outward" through the rings, starting with index 0...
            {
                for(int space = 0; space < 8; space++)
                {
                    SpaceArray[ring][space].anchoredOrb = Convert.ToInt32(file.ReadLine().Trim());
                }
            }
        }
    }

    // A struct to represent a ring pair
    // "anchoredOrb" is which orb is placed "on" a space, or -1 if there is none.
    // Connections is used to "draw lines" between spaces on different rings.
    struct NucRingSpace
    {
        public Vector2 Pos;
        public int anchoredOrb;
        public OrbConnection[] connections;

        public NucRingSpace(Vector2 pos, int connCount)
        {
            this.Pos = pos;
            // Rounding to two decimals strips tiny float errors from the rotation, so positions at
            // a quarter turn come out as exact zeros.
            this.Pos.X = (float)Math.Round(this.Pos.X, 2);
            this.Pos.Y = (float)Math.Round(this.Pos.Y, 2);

            this.anchoredOrb = -1;
            connections = new OrbConnection[connCount];

            for(int i = 0; i < connCount; i++)
            {
                this.connections[i] = new OrbConnection();
            }
        }
    }
}
