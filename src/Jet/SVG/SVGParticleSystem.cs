/*
 * Runs simple 2D particle effects inside an SVG entity. LoadSystem builds one Emitter per Emitter
 * element in the file. Trigger and the rate in Simulate both create particles through Emit, which
 * enforces each emitter's cap. Render advances the simulation by the frame time, then draws each
 * live particle as a rotated, sized and tinted quad in the entity's world space. The sprite
 * objects are pooled across emitters and frames.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// A 2D particle effect drawn in the menu layer it belongs to. LoadSystem reads an effect file
	/// (AssetManager/&lt;name&gt;.xml, such as "2DVFX/LevelUpExplosion"):
	///   &lt;ParticleSystem&gt;
	///     &lt;Emitter texture="SVG/PNG/Sparkle.png" burst="30" rate="0" maxParticles="100"
	///       area="0 0" lifetime="0.6 1.2" speed="200 500" angle="0 360" acceleration="0 600"
	///       maxSpeed="2000" spin="-180 180" maxSpin="720" startSize="40 40" endSize="8 8"&gt;
	///       &lt;Colour&gt;1 1 1 1&lt;/Colour&gt;&lt;Colour&gt;1 0.8 0.2 0&lt;/Colour&gt;
	///     &lt;/Emitter&gt;
	///   &lt;/ParticleSystem&gt;
	/// Pairs "a b" are ranges picked from at random (lifetime in seconds, speed in units a
	/// second, angle and spin in degrees, angle 0 pointing right and 90 down the page) or x y
	/// vectors; area is the size of the rectangle about the origin particles start in. The
	/// colours are the gradient over a particle's life. Trigger fires every emitter's burst; an
	/// enabled emitter with a rate emits continuously. Each render ages, moves and draws the
	/// particles, in the system's own units.
	/// </summary>
	public class SVGParticleSystem : SVGEntity
	{
		/// <summary>
		/// Holds the settings read from the file, plus run-time state: the fractional emission owed
		/// and the live particles.
		/// </summary>
		private class Emitter
		{
			public bool m_Enabled = true;
			public string m_Texture = string.Empty;
			public TexturePageLoader.TextureMapping m_TextureMapping;
			public int m_Burst;
			public float m_Rate;
			public int m_MaxParticles = 100;
			public Vector2 m_Area = Vector2.zero;
			public Vector2 m_LifeTime = new Vector2(1, 1);
			public Vector2 m_Speed = Vector2.zero;
			public Vector2 m_Angle = new Vector2(0, 360);
			public Vector2 m_Acceleration = Vector2.zero;
			/// <summary>
			/// The largest float, so speed is effectively uncapped unless maxSpeed is given.
			/// </summary>
			public float m_MaxSpeed = 3.40282347E+38f;
			public Vector2 m_Spin = Vector2.zero;
			public float m_MaxSpin = 3.40282347E+38f;
			public Vector2 m_StartSize = new Vector2(100, 100);
			public Vector2 m_EndSize = new Vector2(100, 100);
			public Jet2dParticleGradient m_Gradient = new Jet2dParticleGradient();

			/// <summary>
			/// The fractional particle count owed by the rate, carried from one frame to the next.
			/// </summary>
			public float m_EmitDebt;
			public List<Jet2dParticle> m_Particles = new List<Jet2dParticle>();
		}

		private string m_SystemName = string.Empty;
		private List<Emitter> m_Emitters = new List<Emitter>();
		private List<SDSSpriteRenderer.Sprite> m_Sprites = new List<SDSSpriteRenderer.Sprite>();
		private static Vector3[] m_TmpCoords = new Vector3[4];
		private static Vector2[] m_TmpUV = new Vector2[2];

		public SVGParticleSystem()
		{
		}

		/// <summary>
		/// Replaces the effect with the one in the named file; live particles are dropped. A
		/// missing file leaves the system empty.
		/// </summary>
		public void LoadSystem(string name)
		{
			// Particles live inside emitters, so clearing the emitters drops every live particle.
			// The name is kept even if the load fails.
			m_SystemName = name;
			m_Emitters.Clear();

			TextAsset asset = PlatformUtils.LoadResource(EngineConfig.ASSET_MANAGER_ROOT + name, typeof(TextAsset)) as TextAsset;
			if (asset == null)
			{
				Debug.LogWarning("SVGParticleSystem: no particle file " + name);
				return;
			}

			XmlDocument document = new XmlDocument();
			// With no resolver, external DTDs and entities in the file are not fetched.
			document.XmlResolver = null;
			document.Load(new StringReader(asset.text));

			// GetElementsByTagName matches Emitter elements at any depth, in document order.
			foreach (XmlElement e in document.DocumentElement.GetElementsByTagName("Emitter"))
			{
				Emitter emitter = new Emitter();
				emitter.m_Texture = e.GetAttribute("texture");
				// Only the first number counts and it is truncated, so "30.7" gives 30.
				emitter.m_Burst = (int)ReadPair(e, "burst", Vector2.zero).x;
				emitter.m_Rate = ReadPair(e, "rate", Vector2.zero).x;
				// The default is wrapped as (current, 0) so that a missing attribute keeps the
				// field's initial value, 100 here.
				emitter.m_MaxParticles = (int)ReadPair(e, "maxParticles", new Vector2(emitter.m_MaxParticles, 0)).x;
				emitter.m_Area = ReadPair(e, "area", emitter.m_Area);
				emitter.m_LifeTime = ReadPair(e, "lifetime", emitter.m_LifeTime);
				emitter.m_Speed = ReadPair(e, "speed", emitter.m_Speed);
				emitter.m_Angle = ReadPair(e, "angle", emitter.m_Angle);
				emitter.m_Acceleration = ReadPair(e, "acceleration", emitter.m_Acceleration);
				emitter.m_MaxSpeed = ReadPair(e, "maxSpeed", new Vector2(emitter.m_MaxSpeed, 0)).x;
				emitter.m_Spin = ReadPair(e, "spin", emitter.m_Spin);
				emitter.m_MaxSpin = ReadPair(e, "maxSpin", new Vector2(emitter.m_MaxSpin, 0)).x;
				emitter.m_StartSize = ReadPair(e, "startSize", emitter.m_StartSize);
				emitter.m_EndSize = ReadPair(e, "endSize", emitter.m_EndSize);

				// Only the numbers of this emitter's Colour elements are read. Elements with fewer
				// than three numbers are skipped, and alpha defaults to 1.
				foreach (XmlElement c in e.GetElementsByTagName("Colour"))
				{
					float[] v = ReadFloats(c.InnerText);
					if (v.Length >= 3)
					{
						emitter.m_Gradient.m_ColourFrames.Add(new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1.0f));
					}
				}

				m_Emitters.Add(emitter);
			}
		}

		/// <summary>
		/// Fires the burst of every emitter, enabled or not.
		/// </summary>
		public void Trigger()
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				Emitter emitter = m_Emitters[i];
				// Emit stops at the cap. With burst 30, 90 live particles and maxParticles 100,
				// only 10 are added.
				for (int p = 0; p < emitter.m_Burst; p++)
				{
					Emit(emitter);
				}
			}
		}

		/// <summary>
		/// Switches continuous emission on or off; particles already out live on.
		/// </summary>
		public void EnableAllEmitters(bool enable)
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				m_Emitters[i].m_Enabled = enable;
			}
		}

		public bool HasActiveParticles()
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				if (m_Emitters[i].m_Particles.Count > 0)
				{
					return true;
				}
			}
			return false;
		}

		public override void LiveEditorCallback()
		{
			// GUI.Label only draws when it is called during Unity's OnGUI pass.
			int count = 0;
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				count += m_Emitters[i].m_Particles.Count;
			}
			GUI.Label(new Rect(10, 10, 400, 20), m_SystemName + ": " + m_Emitters.Count + " emitters, " + count + " particles");
		}

		// ---------------------------------------------------------------------------------------
		// simulation

		private void Emit(Emitter emitter)
		{
			// A call beyond the cap does nothing, but its caller has still counted it as emitted.
			if (emitter.m_Particles.Count >= emitter.m_MaxParticles)
			{
				return;
			}

			Jet2dParticle particle = new Jet2dParticle();
			// Particles start uniformly inside the area centred on the origin. With area 100 40, x
			// falls in -50..50 and y in -20..20.
			particle.m_Position.Set(Random.Range(-0.5f, 0.5f) * emitter.m_Area.x, Random.Range(-0.5f, 0.5f) * emitter.m_Area.y);
			float angle = Random.Range(emitter.m_Angle.x, emitter.m_Angle.y) * Mathf.Deg2Rad;
			float speed = Random.Range(emitter.m_Speed.x, emitter.m_Speed.y);
			// Because y grows down the page, angle 90 with speed 200 gives velocity (0, 200),
			// moving straight down.
			particle.m_Velocity.Set(Mathf.Cos(angle) * speed, Mathf.Sin(angle) * speed);
			particle.m_Acceleration = emitter.m_Acceleration;
			particle.m_MaxSpeed = emitter.m_MaxSpeed;
			// The starting rotation is always random and not set by the file.
			particle.m_EulerRotation = Random.Range(0.0f, 360.0f);
			particle.m_EulerRotationSpeed = Random.Range(emitter.m_Spin.x, emitter.m_Spin.y);
			particle.m_MaxEulerRotationSpeed = emitter.m_MaxSpin;
			particle.m_StartSize = emitter.m_StartSize;
			particle.m_EndSize = emitter.m_EndSize;
			particle.m_Gradient = emitter.m_Gradient;
			// The 0.01 s floor keeps StartLifeTime above zero, so the ratio in Simulate never
			// divides by zero.
			particle.m_StartLifeTime = Mathf.Max(0.01f, Random.Range(emitter.m_LifeTime.x, emitter.m_LifeTime.y));
			particle.m_LifeTimeLeft = particle.m_StartLifeTime;
			particle.m_RatioUsed = 0.0f;
			emitter.m_Particles.Add(particle);
		}

		private void Simulate(float delta)
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				Emitter emitter = m_Emitters[i];

				if (emitter.m_Enabled && emitter.m_Rate > 0.0f)
				{
					// With rate 30 and 0.016 s frames, the debt goes 0.48, 0.96, then 1.44. That
					// third frame emits one particle and keeps 0.44.
					emitter.m_EmitDebt += emitter.m_Rate * delta;
					while (emitter.m_EmitDebt >= 1.0f)
					{
						emitter.m_EmitDebt -= 1.0f;
						Emit(emitter);
					}
				}

				// Walking backwards lets RemoveAt drop a particle without skipping the next one.
				for (int p = emitter.m_Particles.Count - 1; p >= 0; p--)
				{
					Jet2dParticle particle = emitter.m_Particles[p];
					// A particle that expires this frame is removed before it moves.
					particle.m_LifeTimeLeft -= delta;
					if (particle.m_LifeTimeLeft <= 0.0f)
					{
						emitter.m_Particles.RemoveAt(p);
						continue;
					}
					// With StartLifeTime 1.0 and 0.25 s left, the ratio is 0.75, which then drives
					// the size and colour.
					particle.m_RatioUsed = 1.0f - particle.m_LifeTimeLeft / particle.m_StartLifeTime;

					// Velocity is updated before position. The speed cap rescales the vector's
					// length and keeps its direction.
					particle.m_Velocity += particle.m_Acceleration * delta;
					if (particle.m_Velocity.magnitude > particle.m_MaxSpeed)
					{
						particle.m_Velocity = particle.m_Velocity.normalized * particle.m_MaxSpeed;
					}
					particle.m_Position += particle.m_Velocity * delta;

					particle.m_EulerRotationSpeed += particle.m_EulerRotationAcceleration * delta;
					// Spin speed is limited to ±MaxEulerRotationSpeed in degrees per second.
					particle.m_EulerRotationSpeed = Mathf.Clamp(particle.m_EulerRotationSpeed, -particle.m_MaxEulerRotationSpeed, particle.m_MaxEulerRotationSpeed);
					particle.m_EulerRotation += particle.m_EulerRotationSpeed * delta;
				}
			}
		}

		// ---------------------------------------------------------------------------------------
		// drawing

		public override void Render()
		{
			base.Render();

			// Simulation runs before the alpha check, so a hidden system still ages and emits, but
			// only while Render is called.
			Simulate(Time.deltaTime);

			Color tint = GetRenderColour();
			if (tint.a <= 0.01f)
			{
				return;
			}

			Matrix4x4 world = GetWorldMatrix();
			Vector4 row3 = world.GetRow(3);
			SDSSpriteRenderer renderer = MenuRoot.Instance().GetSpriteRenderer();

			int spriteIndex = 0;
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				Emitter emitter = m_Emitters[i];
				if (emitter.m_Particles.Count == 0)
				{
					continue;
				}

				if (emitter.m_TextureMapping == null)
				{
					// The emitter's particles are not drawn until its image is found, and the
					// lookup is retried on every render.
					emitter.m_TextureMapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(ImageName(emitter.m_Texture));
					if (emitter.m_TextureMapping == null)
					{
						continue;
					}
				}

				// Every particle of an emitter uses the whole image rectangle.
				Vector4 uv = emitter.m_TextureMapping.m_UVRange;
				m_TmpUV[0].Set(uv.x, uv.y);
				m_TmpUV[1].Set(uv.x + uv.z, uv.y + uv.w);

				for (int p = 0; p < emitter.m_Particles.Count; p++)
				{
					Jet2dParticle particle = emitter.m_Particles[p];
					// This is a half extent. With start 40, end 8 and ratio 0.5, the quad is 24
					// wide and the half extent is 12.
					Vector2 size = Vector2.Lerp(particle.m_StartSize, particle.m_EndSize, particle.m_RatioUsed) * 0.5f;
					float angle = particle.m_EulerRotation * Mathf.Deg2Rad;
					Vector2 right = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
					// Down is right turned a quarter clockwise on the y-down page, so right (1, 0)
					// gives down (0, 1).
					Vector2 down = new Vector2(-right.y, right.x);

					Vector2 centre = particle.m_Position;
					// Corner order is top-left, top-right, bottom-left, bottom-right, for an
					// unrotated particle.
					m_TmpCoords[0] = centre - right * size.x - down * size.y;
					m_TmpCoords[1] = centre + right * size.x - down * size.y;
					m_TmpCoords[2] = centre - right * size.x + down * size.y;
					m_TmpCoords[3] = centre + right * size.x + down * size.y;
					for (int c = 0; c < 4; c++)
					{
						m_TmpCoords[c] = world.MultiplyPoint3x4(m_TmpCoords[c]);
						m_TmpCoords[c].x += row3.x;
						m_TmpCoords[c].y += row3.y;
					}

					// The gradient colour at the particle's age is multiplied component-wise by
					// the entity's render colour.
					Color colour = particle.m_Gradient.GetCurrentColour(particle.m_RatioUsed) * tint;

					// One pool serves every emitter, indexed in draw order, and it only grows.
					if (spriteIndex == m_Sprites.Count)
					{
						m_Sprites.Add(new SDSSpriteRenderer.Sprite());
					}
					SDSSpriteRenderer.Sprite sprite = m_Sprites[spriteIndex++];
					sprite.SetMaterial(emitter.m_TextureMapping.m_TexturePageRef.m_Material);
					sprite.SetVerts(m_TmpCoords);
					sprite.SetTextureUV(m_TmpUV);
					sprite.SetColor(colour);
					renderer.SubmitSprite(sprite);
					SVGMetrics.QuadsRendered += 1;
				}
			}
		}

		// ---------------------------------------------------------------------------------------
		// file helpers

		private static string ImageName(string path)
		{
			// "SVG/PNG/Sparkle.png" gives "Sparkle". A name that starts with its only dot, such as
			// ".png", is kept whole.
			int slash = path.LastIndexOf('/');
			string name = slash >= 0 ? path.Substring(slash + 1) : path;
			int dot = name.LastIndexOf('.');
			return dot > 0 ? name.Substring(0, dot) : name;
		}

		private static float[] ReadFloats(string text)
		{
			// Spaces and commas both separate numbers. Tokens that do not parse are dropped, so "1
			// x 2" gives [1, 2]. The invariant culture means the decimal separator is always a
			// dot.
			string[] parts = text.Split(new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			List<float> values = new List<float>();
			for (int i = 0; i < parts.Length; i++)
			{
				float value;
				if (float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					values.Add(value);
				}
			}
			return values.ToArray();
		}

		/// <summary>
		/// "a b" as (a, b), a single number "a" as (a, a).
		/// </summary>
		private static Vector2 ReadPair(XmlElement e, string attribute, Vector2 defaultValue)
		{
			// A missing attribute, or one with no parsable number, gives the default.
			if (!e.HasAttribute(attribute))
			{
				return defaultValue;
			}
			float[] v = ReadFloats(e.GetAttribute(attribute));
			if (v.Length == 0)
			{
				return defaultValue;
			}
			return new Vector2(v[0], v.Length > 1 ? v[1] : v[0]);
		}
	}
}
