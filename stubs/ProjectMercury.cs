// Stand-in for the ProjectMercury particle engine, which is not served on NuGet: a small working
// replacement with only the members the game's OrbManager uses.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;

namespace ProjectMercury
{
    /// <summary>
    /// A span of values that a particle's release value is drawn from.
    /// </summary>
    public struct Range
    {
        public float Minimum;
        public float Maximum;

        public Range(float minimum, float maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public class ParticleEffect
    {
        public EmitterCollection Emitters { get; set; }

        public ParticleEffect()
        {
            Emitters = new EmitterCollection();
        }

        /// <summary>
        /// Copies the emitters and their modifiers, so changing the copy leaves this effect as it is.
        /// </summary>
        public ParticleEffect DeepCopy()
        {
            ParticleEffect copy = new ParticleEffect();
            foreach (Emitter emitter in Emitters)
                copy.Emitters.Add(emitter.DeepCopy());
            return copy;
        }

        public void Trigger(float elapsedSeconds, ref Vector3 position, float layerDepth)
        {
            foreach (Emitter emitter in Emitters)
                emitter.Trigger(new Vector2(position.X, position.Y), layerDepth);
        }

        public void Update(float elapsedSeconds)
        {
            foreach (Emitter emitter in Emitters)
                emitter.Update(elapsedSeconds);
        }
    }

    internal class Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public float Scale;
        public Vector3 Colour;
        public float Opacity;
        public float Age;
        public float LayerDepth;
    }
}

namespace ProjectMercury.Emitters
{
    public enum EmitterBlendMode
    {
        Add
    }

    public class EmitterCollection : List<Emitter>
    {
    }

    public abstract class Emitter
    {
        public int Budget;
        public float Term;
        public EmitterBlendMode BlendMode;
        public Vector3 ReleaseColour;
        public float ReleaseOpacity;
        public int ReleaseQuantity;
        public Range ReleaseScale;
        public Range ReleaseSpeed;
        public ModifierCollection Modifiers = new ModifierCollection();
        public Texture2D ParticleTexture;

        internal List<Particle> Particles;
        protected Random Random;

        public void Initialise()
        {
            Particles = new List<Particle>(Budget);
            Random = new Random();
        }

        internal Emitter DeepCopy()
        {
            Emitter copy = (Emitter)MemberwiseClone();
            copy.Modifiers = new ModifierCollection();
            foreach (Modifier modifier in Modifiers)
                copy.Modifiers.Add(modifier.DeepCopy());
            copy.Particles = null;
            return copy;
        }

        /// <summary>
        /// Gives the offset from the trigger point and the direction of travel of a new particle.
        /// </summary>
        protected abstract void GenerateOffset(out Vector2 offset, out Vector2 direction);

        /// <summary>
        /// Releases ReleaseQuantity particles around the point, never more than Budget alive.
        /// </summary>
        internal void Trigger(Vector2 position, float layerDepth)
        {
            for (int i = 0; i < ReleaseQuantity && Particles.Count < Budget; i++)
            {
                Vector2 offset, direction;
                GenerateOffset(out offset, out direction);
                Particles.Add(new Particle
                {
                    Position = position + offset,
                    Velocity = direction * Draw(ReleaseSpeed),
                    Scale = Draw(ReleaseScale),
                    Colour = ReleaseColour,
                    Opacity = ReleaseOpacity,
                    LayerDepth = layerDepth
                });
            }
        }

        internal void Update(float elapsedSeconds)
        {
            for (int i = Particles.Count - 1; i >= 0; i--)
            {
                Particle particle = Particles[i];
                particle.Age += elapsedSeconds;
                if (particle.Age >= Term)
                {
                    Particles.RemoveAt(i);
                    continue;
                }
                particle.Position += particle.Velocity * elapsedSeconds;
                foreach (Modifier modifier in Modifiers)
                    modifier.Process(particle, particle.Age / Term, elapsedSeconds);
            }
        }

        private float Draw(Range range)
        {
            return MathHelper.Lerp(range.Minimum, range.Maximum, (float)Random.NextDouble());
        }
    }

    public class CircleEmitter : Emitter
    {
        public float Radius;
        public bool Radiate;

        protected override void GenerateOffset(out Vector2 offset, out Vector2 direction)
        {
            double angle = Random.NextDouble() * MathHelper.TwoPi;
            Vector2 outward = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            offset = outward * Radius * (float)Random.NextDouble();
            if (Radiate)
            {
                direction = outward;
            }
            else
            {
                angle = Random.NextDouble() * MathHelper.TwoPi;
                direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            }
        }
    }
}

namespace ProjectMercury.Modifiers
{
    public class ModifierCollection : List<Modifier>
    {
    }

    public abstract class Modifier
    {
        internal Modifier DeepCopy()
        {
            return (Modifier)MemberwiseClone();
        }

        /// <summary>
        /// Applies the modifier to a particle that has lived the given fraction of its term.
        /// </summary>
        internal abstract void Process(Particle particle, float life, float elapsedSeconds);
    }

    public class ColourInterpolator2 : Modifier
    {
        public Vector3 InitialColour;
        public Vector3 FinalColour;

        internal override void Process(Particle particle, float life, float elapsedSeconds)
        {
            particle.Colour = Vector3.Lerp(InitialColour, FinalColour, life);
        }
    }

    public class OpacityFastFadeModifier : Modifier
    {
        public float InitialOpacity;

        internal override void Process(Particle particle, float life, float elapsedSeconds)
        {
            particle.Opacity = InitialOpacity * (1 - life);
        }
    }

    public class DampingModifier : Modifier
    {
        public float DampingCoefficient;

        internal override void Process(Particle particle, float life, float elapsedSeconds)
        {
            particle.Velocity -= particle.Velocity * DampingCoefficient * elapsedSeconds;
        }
    }
}

namespace ProjectMercury.Renderers
{
    public class SpriteBatchRenderer
    {
        private SpriteBatch spriteBatch;

        public IGraphicsDeviceService GraphicsDeviceService { get; set; }
        public Matrix Transformation { get; set; }

        public void LoadContent(ContentManager content)
        {
            spriteBatch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
        }

        /// <summary>
        /// Draws each live particle with its emitter's texture, additively, through Transformation.
        /// </summary>
        public void RenderEffect(ParticleEffect effect, ref Matrix world, ref Matrix view, ref Matrix projection, ref Vector3 cameraPosition)
        {
            foreach (Emitter emitter in effect.Emitters)
            {
                if (emitter.Particles == null || emitter.Particles.Count == 0)
                    continue;

                Texture2D texture = emitter.ParticleTexture;
                Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, Transformation);
                foreach (Particle particle in emitter.Particles)
                {
                    spriteBatch.Draw(texture, particle.Position, null, new Color(particle.Colour) * particle.Opacity, 0f, origin,
                        particle.Scale / texture.Width, SpriteEffects.None, particle.LayerDepth);
                }
                spriteBatch.End();
            }
        }
    }
}
