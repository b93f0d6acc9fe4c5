/*
 * Runs the orbs of a ring-based colour-matching game. Pooled orbs spawn at the sides, drift to the
 * centre, settle inward across the NucRings board, and are cleared in timed, chained sets that
 * raise the score. Each Update steps the effects, spawns on a timer, removes one queued orb per
 * active destroy set every quarter second, and then advances every orb through its states. Orbs
 * claim and release board spaces with Rings.SetAnchored and read them with Rings.GetSpaceOrb,
 * which gives an orb index or -1. A newly Stable orb triggers CheckEliminations. Initialize must
 * run before LoadContent, and both before Update and Draw.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;

using GameLib.GameState;

namespace Nucleus
{
    /// <summary>
    /// As a DrawableGameComponent, its Update and Draw are the per-frame entry points; the other
    /// public methods are called by name.
    /// </summary>
    class OrbManager : DrawableGameComponent
    {
        /// <summary>
        /// Fixed pool of maxOrbs orbs indexed by slot. Dead slots are free, and SpawnOrb reuses the
        /// lowest one. The board stores these slot indices, not the orbs themselves.
        /// </summary>
        private nucOrb[] orbs;
        private int maxOrbs = 50;

        /// <summary>
        /// Four destroy sets of 32 slot indices each, one entry per board space (4 rings of 8),
        /// with -1 marking an unused entry. Each set is a queue: markIndex is where the next marked
        /// orb is written, destroyIndex is the next one Update removes, and destroyPending counts
        /// those still waiting.
        /// </summary>
        private int[][] destroyList;
        private int[] markIndex = new int[4];
        private int[] destroyIndex = new int[4];
        private int[] destroyPending = new int[4];
        /// <summary>
        /// The set that MarkEliminations and LoadState append to. CheckEliminations moves it to the
        /// first set with nothing pending, or leaves it where it was when all four sets are busy.
        /// </summary>
        private int currentDestSet;
        /// <summary>
        /// Per-set score multiplier. The nth orb removed from a set scores 50 × n, and the
        /// multiplier returns to 1 when that set empties.
        /// </summary>
        private int[] scoreChains = new int[] { 1, 1, 1, 1 };

        private int score;

        /// <summary>
        /// Pool of floating score captions, created in LoadContent. A removal takes the first Dead
        /// one and gets none if all 40 are active.
        /// </summary>
        private ScoreEffect[] scoreEffects;

        /// <summary>
        /// Seconds between spawns. Initialize starts spawnTimer equal to this, so the first Update
        /// spawns an orb at once.
        /// </summary>
        private float spawnInterval = 2.0f;
        private float spawnTimer = 2.0f;

        /// <summary>
        /// Seconds between removals within a destroy set. destroyTimer only counts while some set
        /// has orbs pending.
        /// </summary>
        private float destroyInterval = 0.25f;
        private float destroyTimer = 0.5f;

        SpriteBatch spritebatch;

        Texture2D orbTexture;
        Texture2D moveTexture;

        /// <summary>
        /// One burst effect per orb colour. effectLookup maps a colour's PackedValue to that
        /// colour's index in destroyVFX.
        /// </summary>
        List<ParticleEffect> destroyVFX;
        private Dictionary<uint, int> effectLookup;

        SpriteBatchRenderer particleRenderer;

        Random rand;

        /// <summary>
        /// Radius, in centre-relative pixels, at which a Free orb stops drifting and is sent toward
        /// a board space.
        /// </summary>
        int collisionDistance = 120;
        /// <summary>
        /// Drawn orb width in pixels; the sprite scale is orbSize divided by the texture width.
        /// </summary>
        float orbSize = 32;

        /// <summary>
        /// The board of spaces, addressed as Point(ring, position): ring 0 to 3 counting outward,
        /// position 0 to 7 around, wrapping with % 8.
        /// </summary>
        NucRings Rings;



        /// <summary>
        /// Allocates the orb pool and the destroy sets, and gives the board a back reference to
        /// this manager. Their contents are filled in by Initialize.
        /// </summary>
        public OrbManager(Game game, NucRings rings) : base(game)
        {
            orbs = new nucOrb[maxOrbs];

            Rings = rings;
            Rings.OrbM = this;

            destroyList = new int[4][];

            for (int i=0; i<4; ++i)
            {
                destroyList[i] = new int[32];
            }
        }

        /// <summary>
        /// Sum of all removal values so far; Initialize resets it and LoadState restores it.
        /// </summary>
        public int Score
        {
            get
            {
                return score;
            }
        }



        /// <summary>
        /// Resets for a new game. It clears the score, timers, chains and destroy sets, marks every
        /// orb Dead, and rebuilds the seven burst effects and the particle renderer.
        /// </summary>
        public override void Initialize()
        {
            score = 0;
            currentDestSet = 0;
            // Starting the spawn timer full makes the first Update spawn immediately.
            spawnTimer = spawnInterval;
            destroyTimer = 0.0f;
            
            for (int i=0; i<4; ++i)
            {
                scoreChains[i] = 1;
                markIndex[i] = 0;
                destroyIndex[i] = 0;
                destroyPending[i] = 0; 
                
                for (int j=0; j<32; ++j)
	            {
		            destroyList[i][j] = -1;
	            }
            }

            // Dead orbs rest at the centre with no anchor. SpawnOrb sets every field it relies on
            // when it revives a slot.
            for (int i = 0; i < maxOrbs; ++i)
            {
                // White has full alpha. SpawnOrb and LoadState change only R, G and B, so every
                // orb keeps alpha 255 and its PackedValue can match an effectLookup key.
                orbs[i].color = Color.White;
                orbs[i].position = new Vector2(0.0f, 0.0f);
                orbs[i].speed = 0;
                orbs[i].state = nucOrbState.Dead;
                orbs[i].moveTo = new Point((int)orbs[i].position.X, (int)orbs[i].position.Y);
                // (-1, -1) means the orb holds no space; the code tests anchor.X != -1 for this.
                orbs[i].anchor = new Point(-1, -1);
                orbs[i].elimChecked = false;
            }



            effectLookup = new Dictionary<uint, int>();


            particleRenderer = new SpriteBatchRenderer
            {
                GraphicsDeviceService = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService)),
                Transformation = Matrix.CreateTranslation(Vector3.Zero)
            };

            destroyVFX = new List<ParticleEffect>();


            // White template burst. Each Trigger releases 40 particles radiating from a circle of
            // radius 10, with at most 1500 alive at once. The modifiers blend particles from the
            // start colour to black while fading and slowing them.
            destroyVFX.Add(new ParticleEffect
            {
                Emitters = new ProjectMercury.Emitters.EmitterCollection
                {
                    new CircleEmitter
                    {
                        Budget = 1500,
                        Term = 1.5f,
                        BlendMode = EmitterBlendMode.Add,
                        ReleaseColour = Color.White.ToVector3(),
                        ReleaseOpacity = 1.0f,
                        ReleaseQuantity = 40,
                        ReleaseScale = new Range(4.0f, 16.0f),
                        ReleaseSpeed = new Range(40.0f, 100.0f),
                        Radius = 10.0f,
                        Radiate = true,

                        Modifiers = new ModifierCollection
                        {
                            new ColourInterpolator2
                            {
                                InitialColour = Color.White.ToVector3(),
                                FinalColour = Color.Black.ToVector3()
                            },
                            new OpacityFastFadeModifier
                            {
                                InitialOpacity = 1.0f
                            },
                            new DampingModifier
                            {
                                DampingCoefficient = 1.0f
                            }
                        }
                    }
                }
            });
            // Keys must be built from exactly the colours SpawnOrb assigns, because Update indexes
            // effectLookup directly and a missing key throws.
            effectLookup.Add(Color.White.PackedValue, 0);
            




            // Each colour variant is a deep copy of the white burst with only the start colour
            // changed. Colour components here are given on a 0-1 scale.
            ParticleEffect redEffect = destroyVFX[0].DeepCopy();
            ((ColourInterpolator2)((redEffect.Emitters[0].Modifiers[0]))).InitialColour = new Vector3(1, 0, 0);
            // new Color(255, 16, 16) is the red SpawnOrb gives for rolls 1 to 3. The value 1 is
            // this copy's position in destroyVFX, so each Add must keep the two in step.
            effectLookup.Add(new Color(255, 16, 16).PackedValue, 1);
            destroyVFX.Add(redEffect);

            ParticleEffect greenEffect = destroyVFX[0].DeepCopy();
            ((ColourInterpolator2)((greenEffect.Emitters[0].Modifiers[0]))).InitialColour = new Vector3(0, 1, 0);
            effectLookup.Add(new Color(16, 255, 16).PackedValue, 2);
            destroyVFX.Add(greenEffect);

            ParticleEffect blueEffect = destroyVFX[0].DeepCopy();
            ((ColourInterpolator2)((blueEffect.Emitters[0].Modifiers[0]))).InitialColour = new Vector3(0, 0, 1);
            effectLookup.Add(new Color(16, 16, 255).PackedValue, 3);
            destroyVFX.Add(blueEffect);

            ParticleEffect yellowEffect = destroyVFX[0].DeepCopy();
            ((ColourInterpolator2)((yellowEffect.Emitters[0].Modifiers[0]))).InitialColour = new Vector3(1, 1, 0);
            effectLookup.Add(new Color(255, 255, 16).PackedValue, 4);
            destroyVFX.Add(yellowEffect);

            ParticleEffect magentaEffect = destroyVFX[0].DeepCopy();
            ((ColourInterpolator2)((magentaEffect.Emitters[0].Modifiers[0]))).InitialColour = new Vector3(1, 0, 1);
            effectLookup.Add(new Color(255, 16, 255).PackedValue, 5);
            destroyVFX.Add(magentaEffect);

            ParticleEffect cyanEffect = destroyVFX[0].DeepCopy();
            ((ColourInterpolator2)((cyanEffect.Emitters[0].Modifiers[0]))).InitialColour = new Vector3(0, 1, 1);
            effectLookup.Add(new Color(16, 255, 255).PackedValue, 6);
            destroyVFX.Add(cyanEffect);

            // Runs after all copies exist, so each of the seven emitters is initialised and not
            // just the template.
            for (int i = 0; i < destroyVFX.Count; ++i)
            {
                destroyVFX[i].Emitters[0].Initialise();
            }

            // A new game builds new effects and a new renderer, so they get their content again.
            if (orbTexture != null)
                LoadContent();
        }

        /// <summary>
        /// Loads the orb and ring textures, takes the game's SpriteBatch, gives every burst the orb
        /// texture, and builds the 40 score captions. It is declared without override, so it hides
        /// the base method, and only calls made on OrbManager reach it. destroyVFX and
        /// particleRenderer must already exist, so Initialize has to run first.
        /// </summary>
        public void LoadContent()
        {
            orbTexture = Game.Content.Load<Texture2D>("orb");
            moveTexture = Game.Content.Load<Texture2D>("ring");
            // The cast requires the game to be a NucleusGame; the SpriteBatch is shared rather
            // than created here.
            spritebatch = ((NucleusGame)Game).spritebatch;
            for (int i = 0; i < destroyVFX.Count; ++i)
            {
                destroyVFX[i].Emitters[0].ParticleTexture = orbTexture;
            }
            particleRenderer.LoadContent(Game.Content);

            // Recreated on every load, so any captions that are showing are dropped.
            scoreEffects = new ScoreEffect[40];
            SpriteFont caption = Game.Content.Load<SpriteFont>("ScoreFont");
            for (int i = 0; i < scoreEffects.Length; ++i)
            {
                scoreEffects[i] = new ScoreEffect(caption);
            }

            base.LoadContent();
        }

        /// <summary>
        /// Steps one frame in a fixed order: effects, spawning, one removal per pending destroy
        /// set, timers, then every orb's state. Removals run before the orb loop, so the refill
        /// moves queued when a set empties start animating in the same frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            if (rand == null)
            {
                // Seeded from the milliseconds part of the game time on the first call. SpawnOrb
                // needs rand, and this runs before the first spawn.
                rand = new Random(time.TotalGameTime.Milliseconds);
            }

            for (int i = 0; i < destroyVFX.Count; ++i)
            {
                // Bursts keep simulating every frame, even when nothing is clearing, so particles
                // from the last removal finish fading.
                destroyVFX[i].Update((float)time.ElapsedGameTime.TotalSeconds);
            }

            for (int i=0; i<scoreEffects.Length; ++i)
            {
                scoreEffects[i].Update(time);
            }

            // At most one spawn per frame. Subtracting the interval, instead of zeroing the timer,
            // keeps any overshoot; after one frame longer than two seconds, the following frames
            // each spawn until the timer falls below the interval.
            if (spawnTimer >= spawnInterval)
            {
                SpawnOrb();
                spawnTimer -= spawnInterval;
            }

            // Every 0.25 seconds, each set with pending orbs loses its next orb. Sets clear side
            // by side, each with its own chain multiplier.
            if (destroyTimer >= destroyInterval)
            {
                destroyTimer -= destroyInterval;
                for (int i = 0; i < 4; ++i)
                {
                    if (destroyPending[i] > 0)
                    {
                        // destroyIndex walks the set in the order MarkEliminations queued it.
                        int currentIndex = destroyList[i][destroyIndex[i]];
                        // Screen position of the orb's space, used for both the burst and the
                        // score caption.
                        Vector3 vfxLocation = new Vector3(Rings.GetSpaceLocation(orbs[currentIndex].anchor), 0.0f);
                        destroyVFX[effectLookup[orbs[currentIndex].color.PackedValue]].Trigger((float)time.ElapsedGameTime.TotalSeconds, ref vfxLocation, 0);
                        orbs[currentIndex].state = nucOrbState.Dead;
                        // The board space is freed before the anchor is cleared; afterwards both
                        // anchor and moveTo are (-1, -1).
                        Rings.SetAnchored(orbs[currentIndex].anchor, -1);
                        orbs[currentIndex].anchor = new Point(-1, -1);
                        orbs[currentIndex].moveTo = orbs[currentIndex].anchor;

                        // Score receiver
                        int value = 50 * scoreChains[i];
                        // Worked example: a set of three orbs scores 50, then 100, then 150, for
                        // 300 in total.
                        score += value;
                        ((GameplayState)((IGSManager)Game.Services.GetService(typeof(IGSManager))).GetState()).UpdateScore();
                        scoreChains[i]++;

                        // Uses the first idle caption; if all 40 are busy, this removal shows no
                        // number.
                        for (int j=0; j<scoreEffects.Length; ++j)
                        {
                            if (scoreEffects[j].State == ScoreEffect.SEState.Dead)
                            {
                                scoreEffects[j].Trigger(value, new Vector2(vfxLocation.X, vfxLocation.Y), orbs[currentIndex].color);
                                break;
                            }
                        }


                        destroyIndex[i]++;
                        destroyPending[i]--;
                        // The set is now empty. Its counters and chain reset, and the board closes
                        // the gaps the removals left.
                        if (destroyPending[i] <= 0)
                        {
                            destroyIndex[i] = 0;
                            markIndex[i] = 0;
                            scoreChains[i] = 1;


                            // Gravity pass over the 8 positions. First, a Stable ring-1 orb at j
                            // moves to ring 0 at j, or failing that to ring 0 at j+1. Then, if
                            // ring 1 at j is empty, it takes a Stable orb from ring 2 at j-1, else
                            // from ring 3 at j, else from ring 2 at j. Each move claims its target
                            // at once, so later positions in the loop see it as taken.
                            for (int j=0; j<8; ++j)
                            {
                                int index = Rings.GetSpaceOrb(new Point(1, j));
                                if (index != -1 && orbs[index].state == nucOrbState.Stable && Rings.GetSpaceOrb(new Point(0,j)) == -1)
                                {
                                    orbs[index].moveTo = new Point(0,j);
                                    orbs[index].state = nucOrbState.Moving;

                                    Rings.SetAnchored(orbs[index].anchor, -1);
                                    Rings.SetAnchored(orbs[index].moveTo, index);
                                }
                                else if (index != -1 && orbs[index].state == nucOrbState.Stable && Rings.GetSpaceOrb(new Point(0,(j+1)%8)) == -1)
                                {
                                    orbs[index].moveTo = new Point(0, (j+1)%8);
                                    orbs[index].state = nucOrbState.Moving;

                                    Rings.SetAnchored(orbs[index].anchor, -1);
                                    Rings.SetAnchored(orbs[index].moveTo, index);
                                }

                                // Read again, because the step above may just have emptied this
                                // space.
                                index = Rings.GetSpaceOrb(new Point(1, j));
                                if (index == -1 && Rings.GetSpaceOrb(new Point(2, (j+7)%8)) != -1 && orbs[Rings.GetSpaceOrb(new Point(2,(j+7)%8))].state == nucOrbState.Stable)
                                {
                                    int tempIndex = Rings.GetSpaceOrb(new Point(2,(j+7)%8));
                                    orbs[tempIndex].moveTo = new Point(1,j);
                                    orbs[tempIndex].state = nucOrbState.Moving;
                                    
                                    Rings.SetAnchored(orbs[tempIndex].anchor, -1);
                                    Rings.SetAnchored(new Point(1,j), tempIndex);
                                }
                                else if (index == -1 && Rings.GetSpaceOrb(new Point(3, j)) != -1 && orbs[Rings.GetSpaceOrb(new Point(3,j))].state == nucOrbState.Stable)
                                {
                                    int tempIndex = Rings.GetSpaceOrb(new Point(3,j));
                                    orbs[tempIndex].moveTo = new Point(1,j);
                                    orbs[tempIndex].state = nucOrbState.Moving;
                                    
                                    Rings.SetAnchored(orbs[tempIndex].anchor, -1);
                                    Rings.SetAnchored(new Point(1,j), tempIndex);
                                }
                                else if (index == -1 && Rings.GetSpaceOrb(new Point(2, j)) != -1 && orbs[Rings.GetSpaceOrb(new Point(2,j))].state == nucOrbState.Stable)
                                {
                                    int tempIndex = Rings.GetSpaceOrb(new Point(2,j));
                                    orbs[tempIndex].moveTo = new Point(1,j);
                                    orbs[tempIndex].state = nucOrbState.Moving;
                                    
                                    Rings.SetAnchored(orbs[tempIndex].anchor, -1);
                                    Rings.SetAnchored(new Point(1,j), tempIndex);
                                }
                            }
                                                   
                            // Clears the set's entries so the next chain starts from an empty
                            // list.
                            for (int j=0; j<32; ++j)
                            {
                                destroyList[i][j] = -1;
                            }
                        }
                    }
                }
            }

            // destroyTimer only advances while some set is pending. The remainder left after a
            // chain's last removal shortens the wait before the next chain's first removal.
            spawnTimer += (float)time.ElapsedGameTime.TotalSeconds;
            if (destroyPending[0] > 0 || destroyPending[1] > 0 || destroyPending[2] > 0 || destroyPending[3] > 0)
            {
                destroyTimer += (float)time.ElapsedGameTime.TotalSeconds;
            }

            for (int i = 0; i < maxOrbs; ++i)
            {
                switch (orbs[i].state)
                {
                    case nucOrbState.Dead:
                    case nucOrbState.Destroying:
                        break;

                    // Example: an orb spawned at (420, 0) with speed 50 covers the 300 pixels to
                    // the collision radius in 6 seconds.
                    case nucOrbState.Free:
                        if (orbs[i].position.Length() <= collisionDistance)
                        {
                            // FindClosestTo takes screen coordinates, hence the transform. The
                            // target is not claimed here; it is tested only when the move
                            // finishes.
                            orbs[i].moveTo = Rings.FindClosestTo(TransformForScreen(orbs[i].position));
                            orbs[i].state = nucOrbState.Moving;
                        }
                        else
                        {
                            // Steps straight toward the centre, since the normalized negated
                            // position is a unit vector pointing inward.
                            orbs[i].position += orbs[i].speed * (float)time.ElapsedGameTime.TotalSeconds * Vector2.Normalize(orbs[i].position * -1.0f);
                        }
                        break;

                    case nucOrbState.Moving:
                        // A move lasts one second of AnimateTime; until then only the timer
                        // advances.
                        if (orbs[i].AnimateTime >= 1.0)
                        {
                            // Here another orb holds the target slot. The orb takes that slot as
                            // its anchor and heads outward instead: from ring 2 it goes to ring 3
                            // at the next position, and from any other ring it goes to ring 2 at
                            // the same position. Its state stays Moving, so the same test runs
                            // again after another second of animation.
                            if (Rings.GetSpaceOrb(orbs[i].moveTo) != -1 && Rings.GetSpaceOrb(orbs[i].moveTo) != i)
                            {
                                orbs[i].state = nucOrbState.Moving;
                                orbs[i].anchor = orbs[i].moveTo;
                                orbs[i].AnimateTime = 0;
                                if (orbs[i].moveTo.X == 2)
                                {
                                    orbs[i].moveTo.X = 3;
                                    orbs[i].moveTo.Y = (orbs[i].moveTo.Y + 1) % 8;
                                }
                                else
                                {
                                    orbs[i].moveTo.X = 2;
                                }
                                break;
                            }
                            else
                            {
                                // The target is free or already held by this orb, because moves
                                // started from Unstable claim their target up front. The old
                                // anchor is released only if the board still lists this orb there,
                                // so a space another orb has since taken is left alone.
                                orbs[i].state = nucOrbState.Unstable;
                                if (orbs[i].anchor.X != -1 && Rings.GetSpaceOrb(orbs[i].anchor) == i)
                                {
                                    Rings.SetAnchored(orbs[i].anchor, -1);
                                }
                                // This loop has already passed the orb, so its Unstable state is
                                // resolved on the next Update.
                                Rings.SetAnchored(orbs[i].moveTo, i);
                                orbs[i].anchor = orbs[i].moveTo;
                                orbs[i].AnimateTime = 0;
                            }
                        }
                        else
                        {
                            orbs[i].AnimateTime += (float)time.ElapsedGameTime.TotalSeconds;
                        }
                        break;

                    // Settling: the orb tries to step one ring inward and goes back to Moving. If
                    // no inner space is free, it becomes Stable, its space is confirmed, and
                    // eliminations are checked. Every move releases the current space and claims
                    // the target before animating.
                    case nucOrbState.Unstable:
                        Point current = orbs[i].anchor;
                        switch (current.X)
                        {
                            // Ring 0 has nothing inside it, so an orb here settles at once.
                            case 0:
                                orbs[i].state = nucOrbState.Stable;
                                Rings.SetAnchored(orbs[i].anchor, i);
                                CheckEliminations();
                                break;
                            
                            // Tries ring 0 at the next position first, then at the same one. For
                            // example, from (1, 7) it tries (0, 0) and then (0, 7).
                            case 1:
                                //Move inner if possible
                                if (Rings.GetSpaceOrb(new Point(current.X - 1, (current.Y + 1) % 8)) == -1)
                                {
                                    orbs[i].moveTo.X = (current.X - 1);
                                    orbs[i].moveTo.Y = (current.Y + 1) % 8;
                                    Rings.SetAnchored(orbs[i].anchor, -1);
                                    Rings.SetAnchored(orbs[i].moveTo, i);
                                    orbs[i].state = nucOrbState.Moving;
                                }
                                else if (Rings.GetSpaceOrb(new Point(current.X - 1, current.Y)) == -1)
                                {
                                    orbs[i].moveTo.X = (current.X - 1);
                                    orbs[i].moveTo.Y = current.Y;
                                    Rings.SetAnchored(orbs[i].anchor, -1);
                                    Rings.SetAnchored(orbs[i].moveTo, i);
                                    orbs[i].state = nucOrbState.Moving;
                                }
                                else
                                {
                                    orbs[i].state = nucOrbState.Stable;
                                    Rings.SetAnchored(orbs[i].anchor, i);
                                    CheckEliminations();
                                }
                                break;
                            // Ring 2 likewise tries ring 1 at position + 1, then at the same
                            // position.
                            case 2:
                                if (Rings.GetSpaceOrb(new Point(current.X - 1, (current.Y + 1) % 8)) == -1)
                                {
                                    orbs[i].moveTo.X = (current.X - 1);
                                    orbs[i].moveTo.Y = (current.Y + 1) % 8;
                                    Rings.SetAnchored(orbs[i].anchor, -1);
                                    Rings.SetAnchored(orbs[i].moveTo, i);
                                    orbs[i].state = nucOrbState.Moving;
                                }
                                else if (Rings.GetSpaceOrb(new Point(current.X - 1, current.Y)) == -1)
                                {
                                    orbs[i].moveTo.X = (current.X - 1);
                                    orbs[i].moveTo.Y = current.Y;
                                    Rings.SetAnchored(orbs[i].anchor, -1);
                                    Rings.SetAnchored(orbs[i].moveTo, i);
                                    orbs[i].state = nucOrbState.Moving;
                                }
                                else
                                {
                                    orbs[i].state = nucOrbState.Stable;
                                    Rings.SetAnchored(orbs[i].anchor, i);
                                    CheckEliminations();
                                }
                                break;
                            // Ring 3 links inward only to ring 1 at the same position (X - 2),
                            // matching the neighbours MarkEliminations uses for ring 3.
                            case 3:
                                if (Rings.GetSpaceOrb(new Point(current.X - 2, current.Y)) == -1)
                                {
                                    orbs[i].moveTo.X = (current.X - 2);
                                    orbs[i].moveTo.Y = current.Y;
                                    Rings.SetAnchored(orbs[i].anchor, -1);
                                    Rings.SetAnchored(orbs[i].moveTo, i);
                                    orbs[i].state = nucOrbState.Moving;
                                }
                                else
                                {
                                    orbs[i].state = nucOrbState.Stable;
                                    Rings.SetAnchored(orbs[i].anchor, i);
                                    CheckEliminations();
                                }
                                break;
                        }                        
                        break;
                        
                }
            }
        }

        /// <summary>
        /// Renders the bursts through the particle renderer, then draws the score captions and the
        /// orbs in one additive SpriteBatch pass. Dead and Unstable orbs draw nothing.
        /// </summary>
        public override void Draw(GameTime time)
        {
            Matrix world = Matrix.Identity;
            Matrix view = Matrix.Identity;
            Matrix projection = Matrix.Identity;
            Vector3 cameraPosition = Vector3.Zero;
            for (int i = 0; i < destroyVFX.Count; ++i)
            {
                particleRenderer.RenderEffect(destroyVFX[i], ref world, ref view, ref projection, ref cameraPosition);
            }


            // Deferred mode draws in the order queued, so the captions end up under the orbs;
            // additive blending brightens where sprites overlap.
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            for (int i=0; i<scoreEffects.Length; ++i)
            {
                scoreEffects[i].Draw(spritebatch);
            }

            for (int i = 0; i < maxOrbs; ++i)
            {
                switch (orbs[i].state)
                {
                    case nucOrbState.Free:
                        // Free orbs keep centre-relative positions and are shifted to screen
                        // coordinates. Settled and clearing orbs draw at their board space
                        // instead.
                        spritebatch.Draw(orbTexture, TransformForScreen(orbs[i].position), null, orbs[i].color, 0.0f, new Vector2(orbTexture.Width / 2, orbTexture.Height / 2), orbSize / orbTexture.Width, SpriteEffects.None, 0.0f);
                        break;

                    case nucOrbState.Stable:
                        spritebatch.Draw(orbTexture, Rings.GetSpaceLocation(orbs[i].anchor), null, orbs[i].color, 0.0f, new Vector2(orbTexture.Width / 2, orbTexture.Height / 2), orbSize / orbTexture.Width, SpriteEffects.None, 0.0f);
                        break;

                    // Drawn the same as Stable, so an orb queued for removal looks unchanged until
                    // Update removes it.
                    case nucOrbState.Destroying:
                        spritebatch.Draw(orbTexture, Rings.GetSpaceLocation(orbs[i].anchor), null, orbs[i].color, 0.0f, new Vector2(orbTexture.Width / 2, orbTexture.Height / 2), orbSize / orbTexture.Width, SpriteEffects.None, 0.0f);
                        break;

                    // A move is shown as two ring sprites crossfading as AnimateTime goes from 0
                    // to 1. The start sprite grows from scale 0 to 2 while fading out, and the
                    // target sprite shrinks from 2 to 0 while fading in. At AnimateTime 0.25, the
                    // first is at scale 0.5 and 75% colour, the second at 1.5 and 25%.
                    case nucOrbState.Moving:
                        Vector2 origin = new Vector2(moveTexture.Width / 2, moveTexture.Height / 2);
                        // Lerping toward transparent black fades both colour and alpha together.
                        Color fadeOut = Color.Lerp(orbs[i].color, new Color(0,0,0,0), orbs[i].AnimateTime);
                        Color fadeIn = Color.Lerp(new Color(0,0,0,0), orbs[i].color, orbs[i].AnimateTime);


                        // Orbs coming straight from Free have no anchor, so their start point is
                        // the drift position.
                        if (orbs[i].anchor.X != -1)
                        {
                            spritebatch.Draw(moveTexture, Rings.GetSpaceLocation(orbs[i].anchor), null, fadeOut, 0.0f, origin, orbs[i].AnimateTime * 2.0f, SpriteEffects.None, 0.0f);
                        }
                        else
                        {
                            spritebatch.Draw(moveTexture, TransformForScreen(orbs[i].position), null, fadeOut, 0.0f, origin, orbs[i].AnimateTime * 2.0f, SpriteEffects.None, 0.0f);
                        }
                        spritebatch.Draw(moveTexture, Rings.GetSpaceLocation(orbs[i].moveTo), null, fadeIn, 0.0f, origin, 2.0f - orbs[i].AnimateTime * 2.0f, SpriteEffects.None, 0.0f);
                        break;
                }
            }
            spritebatch.End();
        }

        /// <summary>
        /// Revives the lowest Dead slot as a Free orb just beyond the left or right side. It does
        /// nothing when all 50 slots are in use. It relies on rand, which Update creates before its
        /// first spawn.
        /// </summary>
        public void SpawnOrb()
        {
            int index = 0;

            while (index < maxOrbs && orbs[index].state != nucOrbState.Dead)
            {
                index++;
            }

            if (index < maxOrbs)
            {
                if (rand.Next(2) == 0)
                {
                    // After TransformForScreen this becomes a screen x of -20 or 820. The y from
                    // rand.Next(-240, 241) covers -240 to 240 inclusive.
                    orbs[index].position.X = -420.0f;
                }
                else
                {
                    orbs[index].position.X = 420.0f;
                }
                orbs[index].position.Y = rand.Next(-240, 241);

                orbs[index].state = nucOrbState.Free;
                orbs[index].speed = 50;
                orbs[index].AnimateTime = 0.0f;
                orbs[index].anchor = new Point(-1, -1);
                orbs[index].moveTo = new Point(-1, -1);
                orbs[index].elimChecked = false;

                // Colour roll from 1 to 10: red, blue and green get 30% each. On a 10, a second
                // roll gives magenta, cyan or yellow at 3% each, or white at 1%. Channels that are
                // off are set to 16, not 0.
                int i = rand.Next(1, 11);


                if (i >= 1 && i <= 3)
                {
                    orbs[index].color.R = 255;
                    orbs[index].color.B = 16;
                    orbs[index].color.G = 16;
                }
                else if (i >= 4 && i <= 6)
                {
                    orbs[index].color.R = 16;
                    orbs[index].color.B = 255;
                    orbs[index].color.G = 16;
                }
                else if (i >= 7 && i <= 9)
                {
                    orbs[index].color.R = 16;
                    orbs[index].color.B = 16;
                    orbs[index].color.G = 255;
                }
                else
                {
                    int j = rand.Next(1, 11);
                    if (j >= 1 && j <= 3)
                    {
                        orbs[index].color.R = 255;
                        orbs[index].color.B = 255;
                        orbs[index].color.G = 16;
                    }
                    else if (j >= 4 && j <= 6)
                    {
                        orbs[index].color.R = 16;
                        orbs[index].color.B = 255;
                        orbs[index].color.G = 255;
                    }
                    else if (j >= 7 && j <= 9)
                    {
                        orbs[index].color.R = 255;
                        orbs[index].color.B = 16;
                        orbs[index].color.G = 255;
                    }
                    else
                    {
                        orbs[index].color.R = 255;
                        orbs[index].color.B = 255;
                        orbs[index].color.G = 255;
                    }
                }                
            }
        }

        /// <summary>
        /// Returns the orb in a slot. For -1, the board's empty marker, it returns a new orb
        /// coloured black with every other field at its default.
        /// </summary>
        public nucOrb GetOrbAt(int index)
        {
            if (index == -1)
            {
                return new nucOrb
                {
                    color = Color.Black
                };
            }

            return orbs[index];
        }

        /// <summary>
        /// Two orbs match when both are Stable or Destroying and some channel is 255 in both. Red
        /// (255,16,16) and magenta (255,16,255) match on R; red and blue share no full channel and
        /// do not match; white matches every spawn colour. Orbs in any other state never match, so
        /// moving orbs neither join nor bridge a clear.
        /// </summary>
        public static bool CompareOrbs(nucOrb first, nucOrb second)
        {
            if ((first.state != nucOrbState.Stable && first.state != nucOrbState.Destroying) || (second.state != nucOrbState.Stable && second.state != nucOrbState.Destroying))
            {
                return false;
            }
            
            if (first.color.R == 255 && first.color.R == second.color.R)
            {
                return true;
            }
            if (first.color.G == 255 && first.color.G == second.color.G)
            {
                return true;
            }
            if (first.color.B == 255 && first.color.B == second.color.B)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Picks a destroy set, then looks for clears anchored in ring 0. For each occupied ring-1
        /// space whose orb matches an outer neighbour and also a ring-0 neighbour, MarkEliminations
        /// flood-fills from that ring-0 space, so a clear needs matching orbs in ring 0, ring 1 and
        /// ring 2 or 3. It then clears every visited flag and checks for game over.
        /// </summary>
        private void CheckEliminations()
        {
            int side;
            int outer;
            int outerUp;
            int inner;
            int up;

            // Takes the first set with nothing pending. If all four are pending, currentDestSet
            // keeps its last value and new marks join that set's queue.
            for (int i = 0; i < 4; ++i)
            {
                if (destroyPending[i] == 0)
                {
                    currentDestSet = i;
                    break;
                }
            }

            for (int i = 0; i < 8; ++i)
            {
                if (Rings.GetSpaceOrb(new Point(1,i)) != -1)
                {
                    outer = Rings.GetSpaceOrb(new Point(3,i));
                    // (i+7)%8 is i-1 wrapped around; for i = 0 it gives 7.
                    outerUp = Rings.GetSpaceOrb(new Point(2, (i+7) % 8));
                    inner = Rings.GetSpaceOrb(new Point(2,i));
	                if ((outerUp != -1 && CompareOrbs(orbs[Rings.GetSpaceOrb(new Point(1,i))], orbs[outerUp])) || (outer != -1 && CompareOrbs(orbs[Rings.GetSpaceOrb(new Point(1,i))], orbs[outer])) || (inner != -1 && CompareOrbs(orbs[Rings.GetSpaceOrb(new Point(1,i))], orbs[inner])))
	                {
		                // If there is a match at Center, then at least two cells must've been hit, which means the center cell has been hit, and so has the outer loop
                        side = Rings.GetSpaceOrb(new Point(0,i));
                        up = Rings.GetSpaceOrb(new Point(0,(i+1) % 8));
		                // If both ring-0 neighbours match, the fill starts from the one at the
		                // same position.
		                if (side != -1 && CompareOrbs(orbs[Rings.GetSpaceOrb(new Point(1,i))], orbs[side]))
		                {
			                MarkEliminations(new Point(0,i));
		                }
		                else if (up != -1 && CompareOrbs(orbs[Rings.GetSpaceOrb(new Point(1,i))], orbs[up]))
		                {
			                MarkEliminations(new Point(0,(i+1) % 8));
		                }
	                }
                }
            }

            // Reset after every check, so the next CheckEliminations can visit the same orbs
            // again.
            for (int i = 0; i<maxOrbs; ++i)
            {
                orbs[i].elimChecked = false;
            }

            // Runs after marking. An arrival that causes a clear has already turned those orbs
            // Destroying, so the board does not count as full.
            CheckGameOver();
        }

        /// <summary>
        /// Recursive flood fill from a board space, which must hold an orb, since a -1 from
        /// GetSpaceOrb would index outside the pool. It queues the orb in currentDestSet if it is
        /// Stable, then recurses into each unvisited neighbour that CompareOrbs matches with it.
        /// Orbs already Destroying are passed through without being queued again. Neighbours are
        /// reached through their anchor, which for Stable and Destroying orbs is the space they
        /// occupy.
        /// </summary>
        private void MarkEliminations(Point index)
        {
            int current = Rings.GetSpaceOrb(index);
            // Flagged before recursing, so neighbours that match back do not revisit this orb.
            orbs[current].elimChecked = true;
            if(orbs[current].state == nucOrbState.Stable)
            {
                orbs[current].state = nucOrbState.Destroying;
                // The write position resets only when the set empties, so orbs added to a busy set
                // go after its remaining queue.
                destroyList[currentDestSet][markIndex[currentDestSet]] = current;
                markIndex[currentDestSet]++;
                destroyPending[currentDestSet]++;
            }
            
            // Adjacency by ring. Ring 0 at p touches ring 0 at p±1 and ring 1 at p-1 and p. Ring 1
            // at p touches ring 0 at p and p+1, ring 1 at p±1, ring 2 at p-1 and p, and ring 3 at
            // p. Ring 2 at p touches ring 1 at p and p+1 and ring 3 at p and p+1. Ring 3 at p
            // touches ring 1 at p and ring 2 at p-1 and p. Rings 2 and 3 have no same-ring
            // neighbours.
            int temp;
            // Compare all neighbours
            switch(index.X)
            {
                case 0:
                temp = Rings.GetSpaceOrb(new Point(index.X, (index.Y+7)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X, (index.Y+1)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X+1, (index.Y+7)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X+1, index.Y));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                break;
                
                case 1:
                temp = Rings.GetSpaceOrb(new Point(index.X-1, index.Y));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X-1, (index.Y+1)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X, (index.Y+7)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X, (index.Y+1)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X+1, (index.Y+7)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X+2, index.Y));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X+1, index.Y));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                break;
                
                case 2:
                temp = Rings.GetSpaceOrb(new Point(index.X-1, index.Y));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X-1, (index.Y+1)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X+1, index.Y));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X+1, (index.Y+1)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                break;
                
                case 3:
                temp = Rings.GetSpaceOrb(new Point(index.X-2, index.Y));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X-1, (index.Y+7)%8));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                
                temp = Rings.GetSpaceOrb(new Point(index.X-1, index.Y));
                if(temp != -1 && !orbs[temp].elimChecked && CompareOrbs(orbs[current], orbs[temp]))
                {
                    MarkEliminations(orbs[temp].anchor);
                }
                break;
            }
        }

        /// <summary>
        /// The game ends only when all 32 spaces hold Stable orbs; any empty, moving or clearing
        /// space returns at once.
        /// </summary>
        private void CheckGameOver()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (Rings.GetSpaceOrb(new Point(i, j)) == -1 || orbs[Rings.GetSpaceOrb(new Point(i, j))].state != nucOrbState.Stable)
                    {
                        return;
                    }
                }
            }

            // Switches the game state manager to its "GameOver" state.
            IGSManager gsm = (IGSManager)Game.Services.GetService(typeof(IGSManager));

            gsm.ChangeState("GameOver");
        }

        /// <summary>
        /// Turns centre-relative orb coordinates into screen coordinates with the centre at (400,
        /// 240); for example, (-420, 100) becomes (-20, 340).
        /// </summary>
        private Vector2 TransformForScreen(Vector2 position)
        {
            position.X += 400;
            position.Y += 240;
            return position;
        }

        /// <summary>
        /// Writes one value per line: the score, the board's own state, the count of live orbs,
        /// then 13 lines for each non-Dead orb in slot order. Dead orbs are left out, so LoadState
        /// packs the live ones into slots from 0 upward.
        /// </summary>
        public void SaveState(StreamWriter file)
        {
            file.WriteLine(score);
            Rings.SaveState(file);

            int orbCounter = 0;
            for (int i = 0; i < maxOrbs; ++i)
            {
                if (orbs[i].state != nucOrbState.Dead)
                {
                    orbCounter++;
                }
            }

            // The count comes first so the reader knows how many 13-line records follow.
            file.WriteLine(orbCounter);

            for (int i = 0; i < maxOrbs; ++i)
            {
                if (orbs[i].state != nucOrbState.Dead)
                {
                    // The state is written by its enum name, which LoadState matches as text.
                    file.WriteLine(orbs[i].state);
                    file.WriteLine(orbs[i].position.X);
                    file.WriteLine(orbs[i].position.Y);
                    file.WriteLine(orbs[i].AnimateTime);
                    file.WriteLine(orbs[i].color.R);
                    file.WriteLine(orbs[i].color.G);
                    file.WriteLine(orbs[i].color.B);
                    file.WriteLine(orbs[i].anchor.X);
                    file.WriteLine(orbs[i].anchor.Y);
                    file.WriteLine(orbs[i].moveTo.X);
                    file.WriteLine(orbs[i].moveTo.Y);
                    // Written as True or False, which Convert.ToBoolean reads back.
                    file.WriteLine(orbs[i].elimChecked);
                    file.WriteLine(orbs[i].speed);
                }
            }
        }

        /// <summary>
        /// Each orb record is read into the next slot from slot 0 upward, so an orb's index after
        /// loading can differ from its index when saved; the spaces of settled orbs are pointed at
        /// the new index. Slots at or past the saved count keep whatever state they had before the
        /// call. Orbs saved while clearing are queued again in the current destroy set; the chain
        /// counters are not restored.
        /// </summary>
        public void LoadState(StreamReader file)
        {
            score = Convert.ToInt32(file.ReadLine().Trim());
            // The board reads its own lines between the score and the orb count, mirroring
            // SaveState.
            Rings.LoadState(file);

            int orbCounter = Convert.ToInt32(file.ReadLine().Trim());

            for (int i = 0; i < orbCounter; ++i)
            {
                // An unrecognised name leaves the slot's earlier state unchanged; Dead is never
                // saved, so it has no case.
                switch (file.ReadLine().Trim())
                {
                    case "Free":
                        orbs[i].state = nucOrbState.Free;
                        break;

                    case "Moving":
                        orbs[i].state = nucOrbState.Moving;
                        break;

                    case "Stable":
                        orbs[i].state = nucOrbState.Stable;
                        break;

                    case "Unstable":
                        orbs[i].state = nucOrbState.Unstable;
                        break;

                    case "Destroying":
                        orbs[i].state = nucOrbState.Destroying;
                        destroyList[currentDestSet][markIndex[currentDestSet]] = i;
                        markIndex[currentDestSet]++;
                        destroyPending[currentDestSet]++;
                        break;
                }

                // The remaining fields are read in exactly the order SaveState writes them; one
                // line out of step shifts every later value.
                orbs[i].position.X = (float)Convert.ToDouble(file.ReadLine().Trim());
                orbs[i].position.Y = (float)Convert.ToDouble(file.ReadLine().Trim());
                orbs[i].AnimateTime = (float)Convert.ToDouble(file.ReadLine().Trim());
                orbs[i].color.R = Convert.ToByte(file.ReadLine().Trim());
                orbs[i].color.G = Convert.ToByte(file.ReadLine().Trim());
                orbs[i].color.B = Convert.ToByte(file.ReadLine().Trim());
                orbs[i].anchor.X = Convert.ToInt32(file.ReadLine().Trim());
                orbs[i].anchor.Y = Convert.ToInt32(file.ReadLine().Trim());
                orbs[i].moveTo.X = Convert.ToInt32(file.ReadLine().Trim());
                orbs[i].moveTo.Y = Convert.ToInt32(file.ReadLine().Trim());
                orbs[i].elimChecked = Convert.ToBoolean(file.ReadLine().Trim());
                orbs[i].speed = Convert.ToInt32(file.ReadLine().Trim());

                // The rings hold the saved indices; a settled or falling orb takes its space again
                // under its new one.
                if (orbs[i].state == nucOrbState.Stable || orbs[i].state == nucOrbState.Unstable || orbs[i].state == nucOrbState.Destroying)
                    Rings.SetAnchored(orbs[i].anchor, i);
            }
        }


    }
}
