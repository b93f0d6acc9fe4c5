using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nucleus
{
    class TitleScreen
    {
        // Array of orbs to draw on the title screen
        private MenuOrb[] menuorbs;
        private Texture2D orbTex;

        // Font used for the game title
        private SpriteFont font;

        // Menu button graphics
        private Texture2D StartTex;
        private Texture2D SettingTex;
        private Texture2D HelpTex;

        // String used to store the game title
        private System.Text.StringBuilder Title;

        // Rectangles used to locate the menu buttons
        private Rectangle StartButton;
        private Rectangle SettingsButton;
        private Rectangle HelpButton;

        // Location to draw the game title in the center of the screen, for spritebatch.DrawString
        private Vector2 TitlePosition;

        // Whether the menu should be set up for right-handed users (true) or left-handed users (false)
        private bool Righthanded;

        // Delegates used to allow the TitleScreen to work with GameStateManager.
        // Called when the "Start" button is clicked.
        public TitleScreen.OnStartHandler OnStart;
        public delegate void OnStartHandler();

        // Called when the "Settings" button is clicked.
        public TitleScreen.OnSettingsHandler OnSettings;
        public delegate void OnSettingsHandler();

        // Called when the "Help" button is clicked.
        public TitleScreen.OnHelpHandler OnHelp;
        public delegate void OnHelpHandler();

        // Constructor for the title screen.
        // Sets up textures and data needed for the title screen to function. This
        // should be stuff that doesn't change every time the player starts the game.
        public TitleScreen(Texture2D orb, Texture2D start, Texture2D settings, Texture2D help, SpriteFont spritefont)
        {
            // Textures
            orbTex = orb;
            StartTex = start;
            SettingTex = settings;
            HelpTex = help;

            // Title and font
            Title = new System.Text.StringBuilder("Nucleus");
            // By default, set the menu up for right-handed users
            Righthanded = true;
            font = spritefont;

            // Use 7 orbs for the title screen
            menuorbs = new MenuOrb[7];

            // Set up the rest of the data for the title screen
            Initialize();
        }

        // Property to change the Righthanded variable after the object has been set up
        public bool RightHanded
        {
            set
            {
                Righthanded = value;
            }
        }

        // Initializes (or re-initializes) relevant title screen data
        public void Initialize()
        {
            // Sets up the title screen differently for left-handed or right-handed users
            if(Righthanded)
            {
                StartButton.X = 50;
                StartButton.Y = 50;
                StartButton.Width = 64;
                StartButton.Height = 64;

                SettingsButton.X = 50;
                // Buttons are spaced 114 apart, a 64-pixel button plus a 50-pixel gap, so they
                // never overlap.
                SettingsButton.Y = 50 + 114;
                SettingsButton.Width = 64;
                SettingsButton.Height = 64;

                HelpButton.X = 50;
                HelpButton.Y = 50 + 228;
                HelpButton.Width = 64;
                HelpButton.Height = 64;

                // The title's right edge is kept 50 pixels from the 800-pixel screen edge; the
                // width is measured at the 0.75 draw scale so a longer title still fits.
                TitlePosition = new Vector2(800 - 50 - (font.MeasureString(Title).X * 0.75f), 190);
            }
            else
            {
                // 800 - 114 leaves the 64-pixel button 50 pixels in from the right edge, mirroring
                // the right-handed layout's X of 50.
                StartButton.X = 800 - 114;
                StartButton.Y = 50;
                StartButton.Width = 64;
                StartButton.Height = 64;

                SettingsButton.X = 800 - 114;
                SettingsButton.Y = 50 + 114;
                SettingsButton.Width = 64;
                SettingsButton.Height = 64;

                HelpButton.X = 800 - 114;
                HelpButton.Y = 50 + 228;
                HelpButton.Width = 64;
                HelpButton.Height = 64;

                TitlePosition = new Vector2(50, 190);
            }

            // Colors and position data for the menu orbs displayed
            menuorbs[0].color = new Color(255, 0, 0);
            menuorbs[0].minorAngle = -1 * MathHelper.TwoPi;
            menuorbs[0].minorSpeed = 0.8f * MathHelper.PiOver2;

            menuorbs[1].color = new Color(0, 255, 0);
            menuorbs[1].minorAngle = (-1 / 3f) * MathHelper.TwoPi;
            menuorbs[1].minorSpeed = -1 * MathHelper.Pi / 7;

            menuorbs[2].color = new Color(0, 0, 255);
            menuorbs[2].minorAngle = (-1 / 6f) * MathHelper.TwoPi;
            menuorbs[2].minorSpeed = -1 * MathHelper.Pi / 9;

            menuorbs[3].color = new Color(255, 255, 0);
            menuorbs[3].minorAngle = 0;
            menuorbs[3].minorSpeed = MathHelper.PiOver2;

            menuorbs[4].color = new Color(0, 255, 255);
            menuorbs[4].minorAngle = (1 / 6f) * MathHelper.TwoPi;
            menuorbs[4].minorSpeed = -0.5f * MathHelper.PiOver2;

            menuorbs[5].color = new Color(255, 0, 255);
            menuorbs[5].minorAngle = (1 / 3f) * MathHelper.TwoPi;
            menuorbs[5].minorSpeed = (-1 / 3f) * MathHelper.PiOver2;

            menuorbs[6].color = new Color(255, 255, 255);
            menuorbs[6].minorAngle = MathHelper.Pi;
            menuorbs[6].minorSpeed = -0.25f * MathHelper.PiOver2;
        }

        // Updates the state of the title screen
        public void Update(GameTime time, Point tapPoint)
        {
            // Properly handle input - consume a tap point, call a delegate.
            // The delegate calls a function that changes the state in GameStateManager.
            // Nothing done here should need to be undone in the return function.
            if(StartButton.Contains(tapPoint.X, tapPoint.Y))
            {
                // A tap can land in more than one rectangle only if the layouts overlap; as laid
                // out, at most one handler fires per tap. Each delegate must be assigned first or
                // the call throws.
                OnStart();
            }

            if(SettingsButton.Contains(tapPoint.X, tapPoint.Y))
            {
                OnSettings();
            }

            if(HelpButton.Contains(tapPoint.X, tapPoint.Y))
            {
                OnHelp();
            }

            // Animate the title screen orbs
            Update(time);
        }

        // The overloaded version of the update function used here so
        // that the title screen can animate the colors in its orbs on its own
        public void Update(GameTime time)
        {
            // Update the segments of each of the seven menu orbs
            for (int i = 0; i < menuorbs.Length; i++)
            {
                // Apply rotation to the segment
                menuorbs[i].minorAngle += menuorbs[i].minorSpeed * (float)time.ElapsedGameTime.TotalSeconds;

                // Keep the angle between -2pi and 2pi.
                if(menuorbs[i].minorAngle > 2 * Math.PI)
                {
                    menuorbs[i].minorAngle -= MathHelper.TwoPi;
                }
                if(menuorbs[i].minorAngle < -2 * Math.PI)
                {
                    menuorbs[i].minorAngle += MathHelper.TwoPi;
                }
            }
        }

        // The draw function for the title screen
        public void Draw(GameTime time, SpriteBatch spritebatch)
        {
            Matrix orbMatrix;
            Vector2 orbPosition = new Vector2(0, 0);

            // Make sure the spritebatch is prepared to draw the textures over the background
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            // Draw the game title
            spritebatch.DrawString(font, Title, TitlePosition, Color.White, 0.0f, new Vector2(0, 0), 0.75f, SpriteEffects.None, 0.0f);

            // Draw the menu buttons
            spritebatch.Draw(StartTex, StartButton, Color.White);
            spritebatch.Draw(SettingTex, SettingsButton, Color.White);
            spritebatch.Draw(HelpTex, HelpButton, Color.White);

            // Draw the menu orbs
            for (int i = 0; i < menuorbs.Length; i++)
            {
                // Determine the dot location and color
                orbPosition.X = 286;
                orbPosition.Y = 0;
                // Scale (1, 0, 0) zeroes Y after rotation, so each orb slides back and forth along
                // a horizontal line at y 410, reaching 286 pixels either side of x 400.
                orbMatrix = Matrix.CreateRotationZ(menuorbs[i].minorAngle) * Matrix.CreateScale(1, 0, 0) * Matrix.CreateTranslation(400, 450 - 40, 0);
                orbPosition = Vector2.Transform(orbPosition, orbMatrix);

                // Draw the segment of the ring
                spritebatch.Draw(orbTex, orbPosition, null, menuorbs[i].color, 0f, new Vector2(orbTex.Width / 2, orbTex.Height / 2), new Vector2(128 / (float)orbTex.Width, 128 / (float)orbTex.Height), SpriteEffects.None, 0);
            }

            // Stop drawing with the spritebatch for now, all graphics are drawn
            spritebatch.End();
        }
    }
}
