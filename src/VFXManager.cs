/*
 * Drives the game's visual feedback from one MonoBehaviour singleton that other scripts reach
 * through Instance. Each Update polls the player's movement state through GameManager and eases a
 * palette toward that mode, or toward the death color. The eased accent and background then feed
 * the procedural parallax field, trail, engine particles, direction indicators and danger styling.
 * Update runs its ticks in a fixed order so later ticks read what earlier ones set that frame;
 * FixedUpdate turns the player toward its velocity and LateUpdate adds shake and size punch to the
 * camera. Most parts are built lazily and retried each frame until the player, camera, shader or
 * canvas they need exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// VFXManager: central visual-feedback controller.
///   1. PALETTE     — the active player mode drives a palette (background, accent,
///                    trail tail) shared by the camera background, the backdrop,
///                    the trail, particles and danger tint.
///   2. BACKGROUND  — procedural parallax layers (nebula, planets, stars, debris)
///                    plus a flat veil between backdrop and gameplay.
///   3. SHIP FLAIR  — mode-colored trail, looping engine glow, one-shot action,
///                    impact and spawn bursts, per-mode player sprite swap and
///                    velocity-facing orientation.
///   4. CAMERA SHAKE — additive trauma (squared, Perlin-driven, low-passed) + size
///                    punch; other scripts call Instance.AddShake(amount, punch).
///   5. DANGER ZONE — DangerObjects, the Obstacle tag and the danger layers get the
///                    OneBtn/DangerStyle material, charged by a front that moves in
///                    from the right screen edge.
///   6. EXTRAS      — direction indicators, URP post-processing pulses and the
///                    collectible pickup flight to the counter.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(1000)]
public class VFXManager : MonoBehaviour {

	#region Singleton

	/// <summary>
	/// Set in Awake to the first instance; any later duplicate destroys its own GameObject, and
	/// OnDestroy clears this only while it still points at the same object.
	/// </summary>
	public static VFXManager Instance { get; private set; }

	#endregion

	#region Palettes

	/// <summary>
	/// Visual mode. ReadState maps the three matching player movement states onto it and keeps the
	/// previous value for every other state.
	/// </summary>
	private enum LevelType {
		JumpDash,
		Gravity,
		ZipZap
	}

	/// <summary>
	/// Three colors per mode: background eases onto the camera clear color and veil, accent heads
	/// the trail and drives tints, and trailTail is the trail's far end and is also passed to the
	/// particle factory.
	/// </summary>
	[System.Serializable]
	public class Palette {
		public Color background;
		public Color accent;
		public Color trailTail;
	}

	[Header("Palettes")]
	[SerializeField]
	private Palette jumpDashPalette = new Palette {
		background = new Color(0.05f, 0.08f, 0.15f),   // deep space blue-navy
		accent = new Color(0.28f, 0.72f, 1f),           // ice blue
		trailTail = new Color(0.12f, 0.30f, 0.50f)
	};
	[SerializeField]
	private Palette gravityPalette = new Palette {
		background = new Color(0.10f, 0.06f, 0.17f),    // deep violet
		accent = new Color(0.72f, 0.34f, 1f),           // violet
		trailTail = new Color(0.30f, 0.14f, 0.50f)
	};
	[SerializeField]
	private Palette zipZapPalette = new Palette {
		background = new Color(0.14f, 0.09f, 0.06f),    // warm dark bronze
		accent = new Color(1f, 0.62f, 0.18f),           // zip-zap orange
		trailTail = new Color(0.50f, 0.28f, 0.08f)
	};
	/// <summary>
	/// Replaces only the background target while dead; the accent keeps easing toward the current
	/// mode's palette.
	/// </summary>
	[SerializeField]
	private Color deathBackground = new Color(0.16f, 0.03f, 0.05f); // background target while dead
	/// <summary>
	/// Used as 1 - exp(-speed * dt), which makes the easing frame-rate independent: at 3 and 60 fps
	/// each frame closes about 4.9% of the remaining gap, and about 95% is closed after one second.
	/// </summary>
	[SerializeField]
	private float paletteLerpSpeed = 3f;
	/// <summary>
	/// When false the camera's clear color is left alone, but liveBackground still feeds the veil
	/// and each layer's depthFade.
	/// </summary>
	[SerializeField]
	private bool driveCameraBackground = true;

	private Color liveBackground;   // eased each frame toward the palette (or death) background
	private Color liveAccent;

	/// <summary>
	/// Starts at JumpDash to match the colors Awake seeds, so the first state read only counts as a
	/// change when it differs.
	/// </summary>
	private LevelType currentLevel = LevelType.JumpDash;
	private bool isDead;
	private bool isScripted;
	/// <summary>
	/// Previous-frame copy of isScripted, compared in TickPalette to find the rising edge.
	/// </summary>
	private bool wasScripted;
	/// <summary>
	/// Becomes true after the first frame that has a player, so the initial mode read runs
	/// OnLevelChanged but not the mode-swap shake.
	/// </summary>
	private bool hasPolledOnce;
	/// <summary>
	/// Latched true the first time ReadState finds a player; nothing here resets it, not even
	/// NotifyRestart.
	/// </summary>
	private bool hasPlayerState;

	// Eased level accent: background layers, direction indicators and the danger tint read it.
	public Color CurrentAccent { get; private set; }

	private Palette PaletteFor(LevelType t) {
		switch (t) {
			case LevelType.Gravity: return gravityPalette;
			case LevelType.ZipZap: return zipZapPalette;
			default: return jumpDashPalette;
		}
	}

	/// <summary>
	/// Reads the live player state and, as a side effect, updates isDead and isScripted. Dead,
	/// Scripted and any other state that is not a mode return currentLevel, so dying or riding a
	/// jump pad never changes the palette mode. With no GameManager or player, isDead is forced
	/// false but isScripted keeps its last value.
	/// </summary>
	private LevelType ReadState() {
		GameManager gm = GameManager.instance;
		if(gm == null || gm.getPlayer() == null) {
			isDead = false; // no player = no death background
			return currentLevel;
		}
		hasPlayerState = true;
		EPlayerMovementState state = gm.getPlayer().getCurrentState();
		isDead = state == EPlayerMovementState.Dead;
		isScripted = state == EPlayerMovementState.Scripted;
		switch(state) {
			case EPlayerMovementState.Gravity: return LevelType.Gravity;
			case EPlayerMovementState.ZipZap: return LevelType.ZipZap;
			case EPlayerMovementState.JumpDash: return LevelType.JumpDash;
			default:
				// Other states: keep the last level.
				return currentLevel;
		}
	}

	/// <summary>
	/// The order inside matters. The level change is applied first so OnLevelChanged relights the
	/// right engine, then the scripted and death edges, then the color easing. When the first read
	/// is JumpDash nothing fires, because currentLevel already equals it.
	/// </summary>
	private void TickPalette(float dt) {
		LevelType level = ReadState();
		if(level != currentLevel) {
			currentLevel = level;
			OnLevelChanged();
			if(hasPolledOnce) OnModeSwap(); // real swap, not the first read after Start
		}
		// Set after the comparison so the very first frame with a player is never treated as a
		// swap.
		if(hasPlayerState) hasPolledOnce = true;

		// Scripted rising edge = jump pad.
		if(isScripted != wasScripted) {
			wasScripted = isScripted;
			if(isScripted) JumpPadResponse();
		}

		// Death edge: entering Dead stops every engine, and leaving it runs OnLevelChanged, which
		// relights the current engine and replays its action burst. wasDead is declared in the
		// trail region, and NotifyRestart clears it.
		if(isDead != wasDead) {
			wasDead = isDead;
			if(isDead) StopAllEngines();
			else OnLevelChanged();       // back alive: relight the engines
		}
		Palette p = PaletteFor(currentLevel);
		Color targetBg = isDead ? deathBackground : p.background;
		// One shared factor eases both the background and the accent at the same rate.
		float t = 1f - Mathf.Exp(-paletteLerpSpeed * dt);
		liveBackground = Color.Lerp(liveBackground, targetBg, t);
		liveAccent = Color.Lerp(liveAccent, p.accent, t);
		// Published before the background, danger and indicator ticks that read it later in the
		// same Update.
		CurrentAccent = liveAccent;
		if(driveCameraBackground && ActiveCamera != null) {
			ActiveCamera.backgroundColor = liveBackground;
		}
	}

	#endregion

	#region Background

	/// <summary>
	/// Inspector settings for one parallax layer. count nodes are spawned with scale, parallax
	/// factor and spin drawn from the ranges. accentBlend mixes white toward the accent, depthFade
	/// then mixes toward the live background, alpha is the final opacity, twinkle turns on pulsing
	/// and blinking, and renderOrder is added to -1000 for sorting.
	/// </summary>
	[System.Serializable]
	public class BackgroundLayer {
		public string name = "Layer";
		public Sprite[] sprites;
		public int count = 20;
		/// <summary>
		/// x and y are the minimum and maximum of one Random.Range, not two axes; the result
		/// multiplies the scroll speed for that node.
		/// </summary>
		public Vector2 parallaxRange = new Vector2(0.1f, 0.1f);
		/// <summary>
		/// Uniform scale range; the sampled value is used for both x and y.
		/// </summary>
		public Vector2 sizeRange = new Vector2(0.3f, 0.8f);
		[Range(0f, 1f)]
		public float alpha = 0.5f;
		/// <summary>
		/// Degrees per second, sampled in [-spinRange, spinRange]. Zero also turns off the random
		/// starting rotation in RandomizeNode.
		/// </summary>
		public float spinRange;
		[Range(0f, 1f)]
		public float accentBlend = 0.2f;
		[Range(0f, 1f)]
		public float twinkle;
		[Range(0f, 1f)]
		public float depthFade;
		public int renderOrder;
	}

	// Deep-space default layout, re-applyable via the context menu.
	private static BackgroundLayer[] SpaceLayout() {
		// Returns new instances on each call, so the field initializer and ApplySpaceLayout never
		// share objects. Render order rises from 0 (nebula) to 4 (debris), so nearer layers draw
		// on top. With debris parallax at 0.3–0.6 against the nebula's 0.006–0.012, debris scrolls
		// about 50 times faster.
		return new[] {
			// Deep backdrop: huge, dim, slowest parallax, strongest accent.
			new BackgroundLayer {
				name = "Nebula", count = 3,
				parallaxRange = new Vector2(0.006f, 0.012f), sizeRange = new Vector2(5f, 9f),
				alpha = 0.13f, spinRange = 0f, accentBlend = 0.55f,
				twinkle = 0f, depthFade = 0.45f, renderOrder = 0
			},
			// Mid-depth accents with a slow spin.
			new BackgroundLayer {
				name = "Planets", count = 2,
				parallaxRange = new Vector2(0.025f, 0.05f), sizeRange = new Vector2(1.4f, 3f),
				alpha = 0.5f, spinRange = 2f, accentBlend = 0.3f,
				twinkle = 0f, depthFade = 0.3f, renderOrder = 1
			},
			// Far field: dim, tiny, twinkling.
			new BackgroundLayer {
				name = "Stars far", count = 70,
				parallaxRange = new Vector2(0.015f, 0.035f), sizeRange = new Vector2(0.03f, 0.09f),
				alpha = 0.8f, spinRange = 0f, accentBlend = 0.08f,
				twinkle = 0.7f, depthFade = 0.15f, renderOrder = 2
			},
			// Nearer, brighter stars.
			new BackgroundLayer {
				name = "Stars near", count = 26,
				parallaxRange = new Vector2(0.07f, 0.13f), sizeRange = new Vector2(0.08f, 0.17f),
				alpha = 0.95f, spinRange = 0f, accentBlend = 0.12f,
				twinkle = 0.4f, depthFade = 0f, renderOrder = 3
			},
			// Foreground debris: fastest layer, spinning.
			new BackgroundLayer {
				name = "Debris", count = 18,
				parallaxRange = new Vector2(0.3f, 0.6f),
				sizeRange = new Vector2(0.12f, 0.5f), alpha = 0.6f, spinRange = 30f,
				accentBlend = 0.2f, twinkle = 0f, depthFade = 0f, renderOrder = 4
			},
		};
	}

	/// <summary>
	/// Horizontal wrap span. Nodes live in [left, left + band], where left is wrapMargin past the
	/// left edge. With halfW 8.9, lookahead 6 and wrapMargin 2, the band is 23.8 units and its
	/// right end sits 4 units past the right screen edge.
	/// </summary>
	private float BandWidth(float halfW) => 2f * halfW + Mathf.Max(0f, lookahead);

	[ContextMenu("Apply Space Layout")]
	private void ApplySpaceLayout() {
		BackgroundLayer[] space = SpaceLayout();
		if(layers != null) {
			// Keep hand-assigned sprite arrays: match on the old layer's first name token.
			foreach(BackgroundLayer s in space) {
				foreach(BackgroundLayer old in layers) {
					if(old == null || old.sprites == null || old.sprites.Length == 0) continue;
					string key = old.name.Split(' ')[0].ToLowerInvariant();
					if(s.name.ToLowerInvariant().Contains(key)) { s.sprites = old.sprites; break; }
				}
			}
		}
		layers = space;
		// In play mode: drop the built background so it rebuilds with the new layout.
		if(Application.isPlaying && backgroundBuilt) {
			if(bgRoot != null) Destroy(bgRoot.gameObject);
			veil = null;
			nodes = null;
			backgroundBuilt = false;
		}
	}

	private const int kLayoutVersion = 3;
	[SerializeField]
	[HideInInspector]
	private int layoutVersion;

	[Header("Background")]
	[SerializeField]
	private BackgroundLayer[] layers = SpaceLayout();
	[SerializeField]
	private float baseScroll = 2.5f;
	[SerializeField]
	private float speedCoupling = 0.8f;
	/// <summary>
	/// How far past the left screen edge a node must travel before it wraps to the right.
	/// </summary>
	[SerializeField]
	private float wrapMargin = 2f;
	[SerializeField]
	private float verticalFill = 1.2f;   // extra vertical spread so wraps don't leave gaps
	[SerializeField]
	[Tooltip("World units kept populated ahead of the right screen edge.")]
	private float lookahead = 6f;

	[Header("Background veil")]
	[SerializeField]
	[Tooltip("Flat tint plane between backdrop and gameplay. Higher = bg pushed further back.")]
	private bool veilEnabled = true;
	[SerializeField]
	[Range(0f, 1f)]
	private float veilStrength = 0.30f;
	[SerializeField]
	private bool veilUsePaletteColor = true;
	[SerializeField]
	private Color veilCustomColor = Color.black;
	[SerializeField]
	private int veilSortingOrder = -900;

	/// <summary>
	/// Runtime state of one background sprite. offsetX and offsetY are relative to the camera, so
	/// the field follows the camera and only the parallax scroll moves nodes across the view.
	/// </summary>
	private sealed class BgNode {
		public Transform tr;
		public SpriteRenderer sr;
		public int layer;
		public float parallax;
		public float spin;
		public float shade;        // per-node brightness scatter
		public float twinklePhase;
		public float twinkleSpeed;
		public int seed;           // 0-65535 key for the sparkle sequence
		public float offsetX;
		public float offsetY;
	}

	/// <summary>
	/// Flat array covering all layers in layer order; null until BuildBackground runs.
	/// </summary>
	private BgNode[] nodes;
	private Transform bgRoot;
	private SpriteRenderer veil;
	/// <summary>
	/// Guards both the build and RetintBackground; ApplySpaceLayout clears it to force a rebuild.
	/// </summary>
	private bool backgroundBuilt;

	// Plain-white 4x4 square (used for the veil).
	private static Sprite fallbackSquare;
	// 32px soft radial dot.
	private static Sprite fallbackDot;

	/// <summary>
	/// Lazily builds and caches a 4x4 white sprite at 16 pixels per unit, which makes it 0.25 world
	/// units wide. The veil scale in TickBackground depends on that width.
	/// </summary>
	private static Sprite FallbackSquare() {
		if(fallbackSquare != null) return fallbackSquare;
		Texture2D tex = new Texture2D(4, 4);
		Color[] px = new Color[16];
		for(int i = 0; i < px.Length; i++) px[i] = Color.white;
		tex.SetPixels(px);
		tex.Apply();
		fallbackSquare = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 16f);
		return fallbackSquare;
	}

	/// <summary>
	/// Cached 32x32 radial dot. Alpha is the squared linear falloff from 1 at the center to 0 at
	/// half the texture width, so the corners stay fully transparent. At 32 pixels per unit it is
	/// one world unit wide.
	/// </summary>
	private static Sprite FallbackDot() {
		if(fallbackDot != null) return fallbackDot;
		const int size = 32;
		Texture2D tex = new Texture2D(size, size);
		tex.wrapMode = TextureWrapMode.Clamp;
		Color[] px = new Color[size * size];
		for(int y = 0; y < size; y++) {
			for(int x = 0; x < size; x++) {
				float dx = ((x + 0.5f) / size) - 0.5f;
				float dy = ((y + 0.5f) / size) - 0.5f;
				float r = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy) * 2f);
				px[y * size + x] = new Color(1f, 1f, 1f, r * r);
			}
		}
		tex.SetPixels(px);
		tex.Apply();
		fallbackDot = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 32f);
		return fallbackDot;
	}

	private static Sprite fallbackCloud;

	// Soft white cloud blob: radial falloff broken up by value noise.
	private static Sprite FallbackCloud() {
		if(fallbackCloud != null) return fallbackCloud;
		const int size = 96;
		Texture2D tex = new Texture2D(size, size);
		tex.wrapMode = TextureWrapMode.Clamp;
		Color[] px = new Color[size * size];
		for(int y = 0; y < size; y++) {
			for(int x = 0; x < size; x++) {
				float fx = (x + 0.5f) / size;
				float fy = (y + 0.5f) / size;
				// Three octaves of value noise at 3x, 6x and 12x frequency with weights 0.55, 0.3
				// and 0.15, which sum to at most 1. The added offsets move each octave onto
				// different lattice cells.
				float n = ValueNoise(fx * 3f, fy * 3f) * 0.55f
					+ ValueNoise(fx * 6f + 11f, fy * 6f + 7f) * 0.3f
					+ ValueNoise(fx * 12f + 23f, fy * 12f + 31f) * 0.15f;
				float dx = fx - 0.5f;
				float dy = fy - 0.5f;
				// radial falloff + noise edge breakup
				float shape = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy) * 2.2f)
					* (0.35f + 0.65f * n);
				// The radial term reaches zero about 0.45 of the width from the center, the noise
				// scales it between 0.35 and 1, and the 1.6 power pulls mid alphas down further.
				float a = Mathf.Pow(shape, 1.6f);
				px[y * size + x] = new Color(1f, 1f, 1f, a);
			}
		}
		tex.SetPixels(px);
		tex.Apply();
		fallbackCloud = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 96f);
		return fallbackCloud;
	}

	// Smooth 2D value noise in ~[0, 1].
	private static float ValueNoise(float x, float y) {
		// Bilinear blend of the four hashed lattice corners with smoothstep weights, so the result
		// stays continuous across cell boundaries.
		int x0 = Mathf.FloorToInt(x);
		int y0 = Mathf.FloorToInt(y);
		float tx = Mathf.SmoothStep(0f, 1f, x - x0);
		float ty = Mathf.SmoothStep(0f, 1f, y - y0);
		float a = Hash2(x0, y0);
		float b = Hash2(x0 + 1, y0);
		float c = Hash2(x0, y0 + 1);
		float d = Hash2(x0 + 1, y0 + 1);
		return Mathf.Lerp(Mathf.Lerp(a, b, tx), Mathf.Lerp(c, d, tx), ty);
	}

	/// <summary>
	/// Deterministic pseudo-random value in [0, 1) for each integer lattice point, taken as the
	/// fractional part of a scaled sine; the same inputs always give the same output.
	/// </summary>
	private static float Hash2(int x, int y) {
		float h = Mathf.Sin(x * 127.1f + y * 311.7f) * 43758.5453f;
		return h - Mathf.Floor(h);
	}

	/// <summary>
	/// Two-step blend: white toward the eased accent by accentBlend, then toward the live
	/// background by depthFade, so deep layers sink into the backdrop. For the nebula (0.55 then
	/// 0.45), 45% of the final color is the background.
	/// </summary>
	private Color LayerTint(BackgroundLayer layer) {
		Color tint = Color.Lerp(Color.white, CurrentAccent, layer.accentBlend);
		tint = Color.Lerp(tint, liveBackground, layer.depthFade);
		tint.a = layer.alpha;
		return tint;
	}

	/// <summary>
	/// Scales only RGB by the node's shade and leaves the layer alpha intact; a shade up to 1.05
	/// can push channels slightly above the tint.
	/// </summary>
	private void ApplyNodeColor(BgNode node, BackgroundLayer layer) {
		Color tint = LayerTint(layer);
		tint.r *= node.shade;
		tint.g *= node.shade;
		tint.b *= node.shade;
		node.sr.color = tint;
	}

	/// <summary>
	/// Recolors every node at once when the level changes. TickBackground also recolors nodes each
	/// frame.
	/// </summary>
	private void RetintBackground() {
		if(!backgroundBuilt) return;
		for(int i = 0; i < nodes.Length; i++) {
			ApplyNodeColor(nodes[i], layers[nodes[i].layer]);
		}
	}

	/// <summary>
	/// Rerolls every random property of a node and reapplies its color. It runs at build time and
	/// again whenever a node wraps, so a wrapped node comes back looking like a different object.
	/// When the layer has no sprites, the node's current sprite is kept.
	/// </summary>
	private void RandomizeNode(BgNode node, BackgroundLayer layer) {
		float size = UnityEngine.Random.Range(layer.sizeRange.x, layer.sizeRange.y);
		node.tr.localScale = new Vector3(size, size, 1f);
		node.parallax = UnityEngine.Random.Range(layer.parallaxRange.x, layer.parallaxRange.y);
		node.spin = UnityEngine.Random.Range(-layer.spinRange, layer.spinRange);
		node.shade = UnityEngine.Random.Range(0.8f, 1.05f);
		node.twinklePhase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
		node.twinkleSpeed = UnityEngine.Random.Range(0.6f, 2.2f);
		node.seed = UnityEngine.Random.Range(0, 65536);
		if(layer.sprites != null && layer.sprites.Length > 0) {
			node.sr.sprite = layer.sprites[UnityEngine.Random.Range(0, layer.sprites.Length)];
		}
		node.sr.flipX = UnityEngine.Random.value < 0.5f;
		node.tr.rotation = Quaternion.Euler(0f, 0f, layer.spinRange > 0f ? UnityEngine.Random.Range(0f, 360f) : 0f);
		ApplyNodeColor(node, layer);
	}

	/// <summary>
	/// Skipped without a camera and retried next frame. Nodes are scattered evenly across the whole
	/// wrap band and the vertical fill, so no empty stretch scrolls in at the start. Sorting order
	/// -1000 plus renderOrder keeps them behind the veil, which sits at -900 by default.
	/// </summary>
	private void BuildBackground() {
		if(ActiveCamera == null) return;
		int total = 0;
		// Negative counts add zero here, and the inner loop also runs zero times for them, so the
		// array length matches the number of nodes created.
		for(int i = 0; i < layers.Length; i++) total += Mathf.Max(0, layers[i].count);
		nodes = new BgNode[total];
		bgRoot = new GameObject("VFX_Background").transform;
		bgRoot.SetParent(transform, false);
		Camera cam = ActiveCamera;
		float halfH = cam.orthographicSize;
		float halfW = halfH * cam.aspect;
		Vector3 camPos = cam.transform.position;
		float band = BandWidth(halfW);
		float left = -halfW - wrapMargin;
		int idx = 0;
		for(int l = 0; l < layers.Length; l++) {
			BackgroundLayer layer = layers[l];
			for(int c = 0; c < layer.count; c++) {
				GameObject go = new GameObject(layer.name);
				go.transform.SetParent(bgRoot, false);
				SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
				sr.sortingOrder = -1000 + layer.renderOrder;
				BgNode node = new BgNode {
					tr = go.transform,
					sr = sr,
					layer = l
				};
				// Pre-spread across the band so the field is full from the first frame.
				node.offsetX = left + UnityEngine.Random.Range(0f, band);
				node.offsetY = UnityEngine.Random.Range(-halfH * verticalFill, halfH * verticalFill);
				RandomizeNode(node, layer);
				node.tr.position = new Vector3(camPos.x + node.offsetX, camPos.y + node.offsetY, 0f);
				nodes[idx++] = node;
			}
		}
		GameObject veilGo = new GameObject("Veil");
		veilGo.transform.SetParent(bgRoot, false);
		veil = veilGo.AddComponent<SpriteRenderer>();
		veil.sprite = FallbackSquare();
		veil.sortingOrder = veilSortingOrder;
		backgroundBuilt = true;
	}

	/// <summary>
	/// The first call builds the background and returns. Later calls scroll each node left by speed
	/// times its parallax, wrap it by exactly one band when it passes the left bound, and place it
	/// relative to the camera's current position.
	/// </summary>
	private void TickBackground(float dt) {
		if(!backgroundBuilt) { BuildBackground(); return; }
		Camera cam = ActiveCamera;
		if(cam == null) return;

		float halfH = cam.orthographicSize;
		float halfW = halfH * cam.aspect;
		Vector3 camPos = cam.transform.position;
		// Scroll speed: base + coupling * forward player speed.
		float speedLeft = baseScroll + speedCoupling * Mathf.Max(0f, playerSpeedX);
		float band = BandWidth(halfW);
		float left = -halfW - wrapMargin;
		float time = Time.time;

		for(int i = 0; i < nodes.Length; i++) {
			BgNode node = nodes[i];
			BackgroundLayer layer = layers[node.layer];
			// Scrolling is per node: with speedLeft 10.5 and parallax 0.02, a star moves 0.21
			// units per second, which is why far layers look almost still.
			node.offsetX -= speedLeft * node.parallax * dt;
			if(node.spin != 0f) node.tr.Rotate(0f, 0f, node.spin * dt);
			// Adding exactly one band keeps the overshoot: a node that passed the bound by 0.1
			// re-enters 0.1 before the band's right end instead of snapping onto it.
			if(node.offsetX < left) {
				node.offsetX += band; // re-enter ahead of the right edge
				node.offsetY = UnityEngine.Random.Range(-halfH * verticalFill, halfH * verticalFill);
				RandomizeNode(node, layer);
			}
			node.tr.position = new Vector3(camPos.x + node.offsetX, camPos.y + node.offsetY, 0f);
			// Every layer follows the eased accent and background each frame; twinkling layers also
			// pulse and blink.
			if(layer.twinkle > 0f) {
				Color c = LayerTint(layer);
				// Slow brightness pulse.
				float shade = node.shade;
				// The pulse dims by up to twinkle * 0.3. At twinkle 0.7 brightness swings between
				// 1 and 0.79 of the node's shade, at a rate set by twinkleSpeed.
				shade *= 1f - layer.twinkle * 0.3f * (0.5f + 0.5f * Mathf.Sin(time * node.twinkleSpeed + node.twinklePhase));
				// Brief per-cycle blink for a seeded subset of nodes.
				float phase = time * (1f / 1.6f) + node.twinklePhase;
				// The blink clock advances one cycle every 1.6 seconds, offset per node by its
				// twinkle phase.
				int cycle = (int)phase;
				float frac = phase - cycle;
				// The cycle index times a fixed multiplier, XORed with the seed and masked to 10
				// bits, gives a value in 0..1023 that changes every cycle. The node blinks to 5%
				// alpha for the first 8% of the cycle (about 0.13 s) when that value falls below
				// twinkle * 0.3. At twinkle 0.7, about 21% of nodes blink per cycle.
				if(((cycle * 73856093 ^ node.seed) & 1023) / 1023f < layer.twinkle * 0.3f && frac < 0.08f) {
					c.a *= 0.05f;
				}
				c.r *= shade;
				c.g *= shade;
				c.b *= shade;
				node.sr.color = c;
			} else {
				ApplyNodeColor(node, layer);
			}
		}

		// The veil is disabled rather than destroyed when it is turned off or has zero strength,
		// so it can be turned back on at runtime.
		if(veil != null) {
			veil.enabled = veilEnabled && veilStrength > 0f;
			if(veil.enabled) {
				veil.transform.position = new Vector3(camPos.x, camPos.y, 0f);
				// The fallback square is 0.25 world units wide: scale it past the view.
				veil.transform.localScale = new Vector3((halfW * 2f + 2f) / 0.25f, (halfH * 2f + 2f) / 0.25f, 1f);
				// In palette mode the veil uses the eased live background, so it shifts toward the
				// death color along with the camera; veilStrength alone sets its opacity.
				Color vc = veilUsePaletteColor ? liveBackground : veilCustomColor;
				vc.a = veilStrength;
				veil.color = vc;
			}
		}
	}

	#endregion

	#region Ship trail + particles

	[Header("Ship trail + particles")]
	[SerializeField]
	private float trailBaseWidth = 0.4f;
	[SerializeField]
	private float trailSpeedWidth = 0.5f;
	/// <summary>
	/// Forward speed at which the speed term saturates. TickTrail sets the width to base * mode
	/// multiplier * (1 + trailSpeedWidth * clamp01(speed / ref)); at 6 u/s in Gravity that is 0.4 *
	/// 1.6 * 1.25 = 0.8.
	/// </summary>
	[SerializeField]
	private float trailSpeedRef = 12f;
	[SerializeField]
	// Designed trail length; the tick snaps the trail back to it while alive.
	private float trailTime = 0.25f;
	[SerializeField]
	// Per-level trail width multiplier and material.
	private float trailWidthJumpDash = 1f;
	[SerializeField]
	private float trailWidthGravity = 1.6f;
	[SerializeField]
	private float trailWidthZipZap = 1f;
	[SerializeField]
	private Material trailMatJumpDash;
	[SerializeField]
	private Material trailMatGravity;
	[SerializeField]
	private Material trailMatZipZap;
	[SerializeField]
	private VFXMaterialSet particleMats = new VFXMaterialSet();

	[SerializeField]
	// Flat accent tint on the ship body, applied on level change.
	private bool tintShipBody;
	[SerializeField]
	private SpriteRenderer shipBodyRenderer;

	// Per-level player body sprite: swapped on mode change, the old art fades out
	// over playerSpriteFade.
	[Header("Player sprite")]
	[SerializeField]
	private Sprite playerSpriteJumpDash;
	[SerializeField]
	private Sprite playerSpriteGravity;
	[SerializeField]
	private Sprite playerSpriteZipZap;

	/// <summary>
	/// One set per mode. BuildRig fills these only when engine is null, so an engine assigned in
	/// the inspector stops the whole rig from being generated.
	/// </summary>
	[System.Serializable]
	public class ParticleRig {
		public ParticleSystem engine;   // looping glow; on/off per level
		public ParticleSystem action;   // one-shot burst on each player input
		public ParticleSystem impact;   // one-shot burst on obstacle hit
		public ParticleSystem spawn;    // one-shot effect at the player on spawn
		public bool faceVelocity;   // rotate the engine with the flight line
	}

	[SerializeField]
	private ParticleRig jumpDashRig;
	[SerializeField]
	private ParticleRig gravityRig;
	[SerializeField]
	private ParticleRig zipZapRig;
	[SerializeField]
	private Material particleMaterial;

	/// <summary>
	/// TrailRenderer on the player root, looked up once; trailResolved stops further lookups even
	/// when there is none.
	/// </summary>
	private TrailRenderer trail;
	private bool trailResolved;
	private bool particlesBuilt;
	private bool wasDead;
	private bool spawnPlayed;
	/// <summary>
	/// Player whose input event is subscribed, kept so OnDestroy unsubscribes from that same
	/// instance.
	/// </summary>
	private PlayerMovement subscribedPlayer;

	/// <summary>
	/// Reused gradient and key arrays, so ApplyTrailColors builds no new key arrays on each mode
	/// change.
	/// </summary>
	private readonly Gradient trailGradient = new Gradient();
	private readonly GradientColorKey[] trailColorKeys = new GradientColorKey[2];
	private readonly GradientAlphaKey[] trailAlphaKeys = new GradientAlphaKey[2];

	/// <summary>
	/// The trail head uses the mode accent at full alpha and the tail uses trailTail at zero alpha.
	/// These come from the palette directly, not the eased accent, so the trail changes color at
	/// once on a switch.
	/// </summary>
	private void ApplyTrailColors() {
		Palette p = PaletteFor(currentLevel);
		trailColorKeys[0].color = p.accent;
		trailColorKeys[0].time = 0f;
		trailColorKeys[1].color = p.trailTail;
		trailColorKeys[1].time = 1f;
		trailAlphaKeys[0].alpha = 1f;
		trailAlphaKeys[0].time = 0f;
		trailAlphaKeys[1].alpha = 0f;
		trailAlphaKeys[1].time = 1f;
		trailGradient.SetKeys(trailColorKeys, trailAlphaKeys);
		if(trail != null) trail.colorGradient = trailGradient;
	}

	/// <summary>
	/// Checks isPlaying before Play or Stop, so calling this on every level change never restarts a
	/// loop that is already running.
	/// </summary>
	private static void SetRigEngine(ParticleRig r, bool on) {
		if(r == null || r.engine == null) return;
		if(on && !r.engine.isPlaying) r.engine.Play();
		else if(!on && r.engine.isPlaying) r.engine.Stop();
	}

	private Material TrailMaterialFor(LevelType t) {
		switch(t) {
			case LevelType.Gravity: return trailMatGravity;
			case LevelType.ZipZap: return trailMatZipZap;
			default: return trailMatJumpDash;
		}
	}

	private float TrailWidthFor(LevelType t) {
		switch(t) {
			case LevelType.Gravity: return trailWidthGravity;
			case LevelType.ZipZap: return trailWidthZipZap;
			default: return trailWidthJumpDash;
		}
	}

	// sharedMaterial only: renderer.material would clone the material.
	private void ApplyTrailMaterial() {
		// A null material for the mode keeps whatever material the trail already has; textureMode
		// is set only when the material actually changes.
		if(trail == null) return;
		Material m = TrailMaterialFor(currentLevel);
		if(m != null && trail.sharedMaterial != m) {
			trail.sharedMaterial = m;
			trail.textureMode = LineTextureMode.Stretch;
		}
	}

	/// <summary>
	/// Rig for the current mode; input bursts, impacts, spawn and engine facing all go through it.
	/// </summary>
	private ParticleRig CurrentRig() {
		switch(currentLevel) {
			case LevelType.Gravity: return gravityRig;
			case LevelType.ZipZap: return zipZapRig;
			default: return jumpDashRig;
		}
	}

	/// <summary>
	/// Reapplies everything keyed on the mode: trail colors and material, exactly one engine
	/// running (none while dead), background tint, a one-shot action burst as a switch cue, and the
	/// optional body tint. Called from Start, on each mode change, on revival, after particles are
	/// built and from NotifyRestart.
	/// </summary>
	private void OnLevelChanged() {
		ApplyTrailColors();
		ApplyTrailMaterial();
		SetRigEngine(jumpDashRig, currentLevel == LevelType.JumpDash && !isDead);
		SetRigEngine(gravityRig, currentLevel == LevelType.Gravity && !isDead);
		SetRigEngine(zipZapRig, currentLevel == LevelType.ZipZap && !isDead);
		RetintBackground();
		if(!isDead) {
			ParticleRig r = CurrentRig();
			if(r != null && r.action != null) r.action.Play();
		}
		if(tintShipBody && shipBodyRenderer != null) {
			shipBodyRenderer.color = PaletteFor(currentLevel).accent;
		}
	}

	/// <summary>
	/// Retried from Update until particlesBuilt. playerTr is set by TrackPlayer earlier in the same
	/// Update. The method subscribes to input once and bails out again while the particle shader is
	/// missing. With buildPlayerParticles off it still counts as built once subscribed, so rigs set
	/// up by hand keep getting input bursts.
	/// </summary>
	private void BuildParticles() {
		if(playerTr == null) return; // retry next frame
		if(subscribedPlayer == null) {
			var player = GameManager.instance != null ? GameManager.instance.getPlayer() : null;
			if(player != null) {
				player.PlayerHitInputEvent += OnPlayerInput;
				subscribedPlayer = player;
			}
		}
		if(!buildPlayerParticles) {
			if(subscribedPlayer != null) particlesBuilt = true;
			return;
		}
		if(particleMaterial == null) {
			Shader sh = Shader.Find("OneBtn/ParticleGlow");
			if(sh != null) particleMaterial = new Material(sh);
			if(particleMaterial == null) return; // shader not available yet; retry
		}
		BuildRig(jumpDashRig, 0, jumpDashPalette);
		BuildRig(gravityRig, 1, gravityPalette);
		BuildRig(zipZapRig, 2, zipZapPalette);
		particlesBuilt = true;
		// Starts the newly built engine for the current mode and fires its action burst.
		OnLevelChanged();
	}

	// Engine and action follow the player; impact and spawn live under this manager.
	private void BuildRig(ParticleRig rig, int level, Palette pal) {
		// The level index 0, 1, 2 follows the LevelType order, which is how the cast below picks
		// the matching danger style.
		if(rig == null || rig.engine != null) return;
		// Impact uses the level's hazard color.
		Color hazard = DangerFor((LevelType)level).baseColor;
		// Engine and action are parented to the player so they travel with it; impact and spawn
		// are moved to a world position each time they play.
		rig.engine = VFXParticleFactory.BuildEngine(playerTr, particleMats, particleMaterial, pal.accent, pal.trailTail, level);
		rig.action = VFXParticleFactory.BuildAction(playerTr, particleMats, particleMaterial, pal.accent, pal.trailTail, level);
		rig.impact = VFXParticleFactory.BuildImpact(transform, particleMats, particleMaterial, hazard, pal.accent, level);
		rig.spawn = VFXParticleFactory.BuildSpawn(transform, particleMats, particleMaterial, pal.accent, pal.trailTail);
	}

	/// <summary>
	/// Plays the current mode's spawn burst once per run at the player. A rig without a spawn
	/// system also marks it as played, so the check stops. It waits until particles exist and the
	/// player is alive.
	/// </summary>
	private void TickSpawnEffect() {
		if(!playSpawnEffect || spawnPlayed || !particlesBuilt || isDead) return;
		Vector3 pos;
		if(!TryGetPlayerPosition(out pos)) return; // retry until the player exists
		ParticleRig r = CurrentRig();
		if(r == null || r.spawn == null) { spawnPlayed = true; return; }
		r.spawn.transform.position = pos;
		r.spawn.Play();
		spawnPlayed = true;
	}

	private void StopAllEngines() {
		SetRigEngine(jumpDashRig, false);
		SetRigEngine(gravityRig, false);
		SetRigEngine(zipZapRig, false);
	}

	/// <summary>
	/// Handler for the player's input event. Outside JumpDash each tap flips dirSign and flags a
	/// chevron burst. The pending flag also holds off the velocity-based sign update until the next
	/// TickDirectionIndicators shows the burst.
	/// </summary>
	private void OnPlayerInput() {
		if(isDead) return;
		ParticleRig r = CurrentRig();
		if(r != null && r.action != null) {
			if(currentLevel == LevelType.JumpDash) ShapeJumpDashAction(r.action);
			r.action.Play(); // restart the one-shot burst on every tap
		}
		// Outside JumpDash, each input flips the direction indicator.
		if(DirModeActive && currentLevel != LevelType.JumpDash) {
			dirSign = -dirSign;
			dirStrongPending = true;
		}
	}

	private bool PlayerGrounded() {
		var player = GameManager.instance != null ? GameManager.instance.getPlayer() : null;
		return player != null && player.isGrounded();
	}

	// Grounded hop = upward puff; airborne = streak backwards.
	private void ShapeJumpDashAction(ParticleSystem ps) {
		// Velocities are world units per second. Grounded taps throw particles 2–5 up with a
		// little sideways spread; airborne taps throw them 5–9 backwards along -x. The module
		// settings persist until the next tap reshapes them.
		bool grounded = PlayerGrounded();
		var vel = ps.velocityOverLifetime;
		vel.enabled = true;
		vel.space = ParticleSystemSimulationSpace.World;
		if(grounded) {
			vel.x = new ParticleSystem.MinMaxCurve(-1f, 1f);
			vel.y = new ParticleSystem.MinMaxCurve(2f, 5f);
		} else {
			vel.x = new ParticleSystem.MinMaxCurve(-9f, -5f);
			vel.y = new ParticleSystem.MinMaxCurve(-0.8f, 0.8f);
		}
	}

	[SerializeField]
	private bool buildPlayerParticles = true;

	// Plays once per run; reset by NotifyRestart.
	[SerializeField]
	private bool playSpawnEffect = true;

	/// <summary>
	/// Resolves the trail lazily from the player root, then sets its width from the smoothed
	/// forward speed each frame. Engines flagged faceVelocity point along the smoothed velocity,
	/// and keep their last angle when speed drops under 0.1 units per second.
	/// </summary>
	private void TickTrail(float dt) {
		if(!trailResolved && playerTr != null) {
			trail = playerTr.GetComponent<TrailRenderer>();
			trailResolved = true;
			ApplyTrailColors();
			ApplyTrailMaterial();
		}
		if(trail == null) return;
		// Backward motion clamps to zero, so only forward speed widens the trail.
		float speed01 = trailSpeedRef > 0f ? Mathf.Clamp01(playerSpeedX / trailSpeedRef) : 0f;
		trail.widthMultiplier = trailBaseWidth * TrailWidthFor(currentLevel) * (1f + trailSpeedWidth * speed01);
		if(!isDead && trailTime > 0f && !Mathf.Approximately(trail.time, trailTime)) {
			trail.time = trailTime;
		}
		ParticleRig r = CurrentRig();
		if(r != null && r.faceVelocity && r.engine != null && playerVel.sqrMagnitude > 0.01f) {
			float angle = Mathf.Atan2(playerVel.y, playerVel.x) * Mathf.Rad2Deg;
			r.engine.transform.rotation = Quaternion.Euler(0f, 0f, angle);
		}
	}

	#endregion

	#region Player sprite + orientation

	[SerializeField]
	private float playerSpriteFade = 0.2f;   // seconds the old sprite takes to fade out
	/// <summary>
	/// Cached first SpriteRenderer under the player, inactive ones included, used when no
	/// shipBodyRenderer is assigned.
	/// </summary>
	private SpriteRenderer bodySprite;
	/// <summary>
	/// Detects a different body renderer, which forces the mode sprite to be set again without a
	/// fade.
	/// </summary>
	private SpriteRenderer lastBody;
	private SpriteRenderer spriteGhost;      // old sprite, fading out on top of the body
	private LevelType shownSpriteLevel;
	private bool spriteShown;
	private float spriteFade;                // ghost opacity remaining

	[SerializeField]
	private bool orientToVelocity = true;
	[SerializeField]
	private float orientTurnSpeed = 500f;    // deg/s max
	[SerializeField]
	private float orientDeadzone = 1f;       // vertical speed below this keeps the ship level

	private float playerVisualAngle;
	private Rigidbody2D playerBody;
	/// <summary>
	/// Filtered velocity used only for orientation.
	/// </summary>
	private Vector2 orientVel;

	private Sprite PlayerSpriteFor(LevelType t) {
		switch(t) {
			case LevelType.Gravity: return playerSpriteGravity;
			case LevelType.ZipZap: return playerSpriteZipZap;
			default: return playerSpriteJumpDash;
		}
	}

	private SpriteRenderer ResolveBodySprite() {
		if(shipBodyRenderer != null) return shipBodyRenderer;
		if(bodySprite == null && playerTr != null) {
			bodySprite = playerTr.GetComponentInChildren<SpriteRenderer>(true);
		}
		return bodySprite;
	}

	/// <summary>
	/// The first time a body is seen, its mode sprite is set directly. Later mode changes swap the
	/// sprite and, when the player is alive and both sprites exist and differ, leave a ghost of the
	/// old art fading on top. A null sprite for the mode leaves the body's current art untouched.
	/// </summary>
	private void TickPlayerSprite(float dt) {
		SpriteRenderer body = ResolveBodySprite();
		if(body == null) return;
		if(body != lastBody) {
			lastBody = body;
			spriteShown = false;
		}
		Sprite wanted = PlayerSpriteFor(currentLevel);
		if(!spriteShown) {
			if(wanted != null) body.sprite = wanted;
			shownSpriteLevel = currentLevel;
			spriteShown = true;
		} else if(currentLevel != shownSpriteLevel) {
			Sprite previous = body.sprite;
			if(wanted != null) body.sprite = wanted;
			shownSpriteLevel = currentLevel;
			if(!isDead && playerSpriteFade > 0f && wanted != null && previous != null && previous != wanted) {
				StartSpriteFade(body, previous);
			}
		}
		AdvanceSpriteFade(dt);
	}

	/// <summary>
	/// Reuses one ghost renderer, reparented to the current body with an identity local transform
	/// so it covers the body exactly. Sorting one above the body keeps the old art on top while it
	/// fades. A second swap mid-fade restarts at full opacity with the newer outgoing sprite.
	/// </summary>
	private void StartSpriteFade(SpriteRenderer body, Sprite from) {
		if(spriteGhost == null) {
			spriteGhost = new GameObject("VFX_SpriteSwap").AddComponent<SpriteRenderer>();
		}
		Transform ghostTr = spriteGhost.transform;
		ghostTr.SetParent(body.transform, false);
		ghostTr.localPosition = Vector3.zero;
		ghostTr.localRotation = Quaternion.identity;
		ghostTr.localScale = Vector3.one;
		spriteGhost.sprite = from;
		spriteGhost.sharedMaterial = body.sharedMaterial;
		spriteGhost.flipX = body.flipX;
		spriteGhost.flipY = body.flipY;
		spriteGhost.sortingLayerID = body.sortingLayerID;
		spriteGhost.sortingOrder = body.sortingOrder + 1;
		spriteGhost.color = body.color;
		spriteGhost.enabled = true;
		spriteFade = 1f;
	}

	/// <summary>
	/// A linear clock from 1 to 0 over playerSpriteFade seconds, shown through smoothstep: halfway
	/// through, alpha is 0.5, and with a quarter left it is 0.156. Death hides the ghost at once.
	/// </summary>
	private void AdvanceSpriteFade(float dt) {
		if(spriteGhost == null) return;
		if(spriteFade <= 0f || isDead) {
			spriteFade = 0f;
			if(spriteGhost.enabled) spriteGhost.enabled = false;
			return;
		}
		spriteFade = Mathf.MoveTowards(spriteFade, 0f, dt / Mathf.Max(playerSpriteFade, 0.0001f));
		Color c = spriteGhost.color;
		c.a = spriteFade * spriteFade * (3f - 2f * spriteFade); // smoothstep
		spriteGhost.color = c;
		if(spriteFade <= 0f) spriteGhost.enabled = false;
	}

	/// <summary>
	/// Prefers the Rigidbody2D velocity and falls back to the position-derived playerVel; the 0.95
	/// blend per physics step makes orientVel follow almost at once. Vertical speed under
	/// orientDeadzone counts as zero. Because x is floored at 0.0001, moving left or standing still
	/// gives an angle between -90 and 90 instead of a backward-facing ship. At 500 deg/s and a 0.02
	/// s step the turn is at most 10 degrees per step.
	/// </summary>
	private void TickPlayerOrientation(float dt) {
		if(!orientToVelocity || isDead || playerTr == null) return;
		if(playerBody == null) playerBody = playerTr.GetComponent<Rigidbody2D>();
		Vector2 vel = playerBody != null ? playerBody.linearVelocity : playerVel;
		orientVel = Vector2.Lerp(orientVel, vel, 0.95f);
		float vy = Mathf.Abs(orientVel.y) >= orientDeadzone ? orientVel.y : 0f;
		float target = Mathf.Atan2(vy, Mathf.Max(orientVel.x, 0.0001f)) * Mathf.Rad2Deg;
		target = Mathf.Clamp(target, -90f, 90f);
		playerVisualAngle = Mathf.MoveTowardsAngle(playerVisualAngle, target, orientTurnSpeed * dt);
		playerTr.rotation = Quaternion.Euler(0f, 0f, playerVisualAngle);
	}

	#endregion

	#region Camera shake

	[Header("Camera shake")]
	[SerializeField]
	private float traumaDecay = 1.4f;        // per second
	[SerializeField]
	private float shakeMagnitude = 0.5f;     // max world-unit offset at trauma 1
	[SerializeField]
	private float shakeFrequency = 12f;      // Perlin phase speed
	[SerializeField]
	[Tooltip(
		"Low-pass on the shake offset: lower = floatier, higher = snappier.")]
	private float shakeSmoothing = 14f;
	[SerializeField]
	private float punchDecay = 4f;
	[SerializeField]
	private float punchMagnitude = 0.6f;     // orthographic size added at punch 1

	/// <summary>
	/// Shake energy in 0..1. AddShake adds to it, and TickShake removes traumaDecay per unscaled
	/// second, so a 0.6 hit fades in about 0.43 s at decay 1.4.
	/// </summary>
	private float trauma;
	/// <summary>
	/// Strongest pending punch. Punches take the maximum rather than summing, then fall linearly at
	/// punchDecay.
	/// </summary>
	private float traumaPunch;
	/// <summary>
	/// Low-passed offset added to the camera position in LateUpdate.
	/// </summary>
	private Vector3 shakeOffset;
	private float punchSize;
	/// <summary>
	/// Resolved by EnsureCamera every Update; every effect that needs a camera reads it from here.
	/// </summary>
	public Camera ActiveCamera { get; private set; }

	// Call from whatever else wants a jolt (collectibles, death, etc.).
	public void AddShake(float amount, float punch) {
		// Trauma sums and clamps to 1: two 0.35 swaps in a row give 0.7, whose squared shake
		// reaches at most 0.49 of shakeMagnitude.
		trauma = Mathf.Clamp01(trauma + amount);
		traumaPunch = Mathf.Max(traumaPunch, punch);
	}

	[Header("Hit pause")]
	[SerializeField]
	private bool hitPauseEnabled = true;
	[SerializeField]
	private float hitPauseScale = 0.05f;
	[SerializeField]
	private float hitPauseDuration = 0.08f;
	[SerializeField]
	private float hitShake = 0.6f;
	[SerializeField]
	private float hitPunch = 0.5f;

	private Coroutine hitPauseRoutine;

	// Runs in LateUpdate so it offsets the camera's final position for the frame.
	private void TickShake() {
		Camera cam = ActiveCamera;
		if(cam == null) return;
		// Unscaled time keeps decay and wobble running at normal speed while a hit pause lowers
		// timeScale.
		float dt = Time.unscaledDeltaTime;
		trauma = Mathf.Max(0f, trauma - traumaDecay * dt);
		traumaPunch = Mathf.MoveTowards(traumaPunch, 0f, punchDecay * dt);
		float shake = trauma * trauma; // trauma² — small hits barely shake, big hits hard
		Vector3 target = Vector3.zero;
		if(shake > 0f) {
			float t = Time.unscaledTime * shakeFrequency;
			// Two Perlin samples along separate lines of the noise field give independent x and y,
			// remapped from 0..1 to -1..1.
			float x = Mathf.PerlinNoise(t, 0.13f) * 2f - 1f;
			float y = Mathf.PerlinNoise(0.57f, t) * 2f - 1f;
			target = new Vector3(x, y, 0f) * shake * shakeMagnitude;
		}
		// Low-pass the shake target so it reads as a wobble, not jitter.
		float alpha = 1f - Mathf.Exp(-shakeSmoothing * dt);
		shakeOffset = Vector3.Lerp(shakeOffset, target, alpha);
		// Both writes add onto the camera's current position and size for this frame.
		cam.transform.position += shakeOffset;
		// Size punch, filtered the same way.
		punchSize = Mathf.Lerp(punchSize, traumaPunch * punchMagnitude, alpha);
		// A larger orthographic size zooms out: a full punch at magnitude 0.6 widens the
		// half-height by up to 0.6 units.
		if(punchSize > 0.0001f) cam.orthographicSize += punchSize;
	}

	/// <summary>
	/// Slows time for hitPauseDuration real seconds, then sets timeScale to 1, not to any earlier
	/// value. NotifyObstacleHit stops a running routine before starting a new one, and
	/// NotifyRestart also resets timeScale.
	/// </summary>
	private IEnumerator HitPauseRoutine() {
		Time.timeScale = hitPauseScale;
		yield return new WaitForSecondsRealtime(hitPauseDuration);
		Time.timeScale = 1f;
		hitPauseRoutine = null;
	}

	#endregion

	#region Gate tinting

	[Header("Gate tinting")]
	[SerializeField]
	private bool tintGates = true;

	private MaterialPropertyBlock gateBlock;

	/// <summary>
	/// Returns the raw palette accent for a target state, not the eased one; any state other than
	/// ZipZap or Gravity falls back to JumpDash.
	/// </summary>
	public Color AccentForState(EPlayerMovementState s) {
		switch(s) {
			case EPlayerMovementState.ZipZap: return zipZapPalette.accent;
			case EPlayerMovementState.Gravity: return gravityPalette.accent;
			default: return jumpDashPalette.accent;
		}
	}

	// Each switch gate shows the accent of the mode it switches into.
	private void TintGates() {
		// Finds every SwitchGate in the scene on each call, so it runs only on scans, on
		// tagged-obstacle additions and on mode swaps, not every frame. The property block is read
		// first so the renderer's other overrides survive.
		if(!tintGates) return;
		if(gateBlock == null) gateBlock = new MaterialPropertyBlock();
		SwitchGate[] gates = FindObjectsByType<SwitchGate>(FindObjectsSortMode.None);
		for(int i = 0; i < gates.Length; i++) {
			SpriteRenderer sr = gates[i].GetComponent<SpriteRenderer>();
			if(sr == null) continue;
			sr.GetPropertyBlock(gateBlock);
			gateBlock.SetColor(ID_AccentColor, AccentForState(gates[i].switchIntoState));
			sr.SetPropertyBlock(gateBlock);
		}
	}

	#endregion

	#region Danger zone

	[Header("Danger styling")]
	[SerializeField]
	private Material dangerMaterial;
	[SerializeField]
	private Camera targetCamera;
	[SerializeField]
	private LayerMask dangerLayers;
	[SerializeField]
	private LayerMask neverStyleLayers;      // excludes layer-matched renderers without a DangerObject
	/// <summary>
	/// Unscaled seconds between full scans.
	/// </summary>
	[SerializeField]
	private float scanInterval = 0.4f;
	[SerializeField]
	private bool scanObstacleTag = true;

	[Header("Danger zone")]
	[SerializeField]
	private float completeAhead = 2.5f;      // charge reaches 100% this far ahead of the player
	[SerializeField]
	[Range(0f, 0.6f)]
	private float growStartFraction = 0.18f;
	[SerializeField]
	private float edgeRevealTime = 0.45f;   // seconds from entering the view to full edge glow
	[SerializeField]
	private float fillBias = 0.85f;
	[SerializeField]
	private float fillSmoothing = 8f;
	[SerializeField]
	private float revealTime = 0.35f;        // seconds from registration to full visibility

	// Per-level danger looks.
	[Header("Danger look")]
	[SerializeField]
	private DangerStyleSet jumpDashDanger = new DangerStyleSet();

	/// <summary>
	/// Colors and energy settings per mode. energy is sent to the shader as its integer enum value
	/// through _StyleMode, and baseColor also tints the impact burst.
	/// </summary>
	[System.Serializable]
	public class DangerStyleSet {
		public Color baseColor = new Color(1f, 0.35f, 0.15f);
		public Color glowColor = new Color(1f, 0.55f, 0.2f);
		public DangerEnergy energy = DangerEnergy.Ember;
		public float energyDensity = 5f;
		public float scrollSpeed = 0.8f;
	}

	/// <summary>
	/// The shader receives these as 0, 1 and 2, so reordering the values changes what each style
	/// sends.
	/// </summary>
	public enum DangerEnergy {
		Ember,
		Void,
		Current
	}

	[SerializeField]
	private DangerStyleSet gravityDanger = new DangerStyleSet {
		baseColor = new Color(0.36f, 0.13f, 0.62f),
		glowColor = new Color(0.66f, 0.40f, 1f),
		energy = DangerEnergy.Void,
		energyDensity = 4f,
		scrollSpeed = 0.5f
	};
	[SerializeField]
	private DangerStyleSet zipZapDanger = new DangerStyleSet {
		baseColor = new Color(1f, 0.45f, 0.1f),
		glowColor = new Color(1f, 0.85f, 0.4f),
		energy = DangerEnergy.Current,
		energyDensity = 6f,
		scrollSpeed = 1.4f
	};
	[SerializeField]
	private float rimWorldWidth = 0.12f;
	[SerializeField]
	private float rimWidthScale = 1f;
	[SerializeField]
	private float intensity = 1.4f;
	[SerializeField]
	private float baseReadability = 0.18f;
	[SerializeField]
	private float fillFrontGlow = 1.8f;
	[SerializeField]
	private float featureScale = 1f;
	// Grayscale noise shaping the grow front per mode. Null = flat front.
	[Tooltip("Grayscale noise shaping the grow front + edge reveal per mode (flame / swirl / electric). Empty = flat front.")]
	[SerializeField]
	private Texture2D growNoiseJumpDash;
	[SerializeField]
	private Texture2D growNoiseGravity;
	[SerializeField]
	private Texture2D growNoiseZipZap;
	[SerializeField]
	[Range(0f, 1f)]
	[Tooltip("How much the grow noise breaks up the fill front (0 = straight sweep).")]
	private float growJitter = 0.3f;
	[SerializeField]
	private float edgeGlow = 2f;
	[SerializeField]
	private float outerGlow = 1f;
	[SerializeField]
	private float fillSoftness = 0.18f;
	[SerializeField]
	private bool dangerTintAccent;
	[SerializeField]
	[Range(0f, 1f)]
	private float accentTintAmount = 0.4f;

	/// <summary>
	/// Shared scratch block created in Awake. Each use reads the renderer's block into it, edits it
	/// and writes it back.
	/// </summary>
	private MaterialPropertyBlock dangerBlock;
	/// <summary>
	/// Starts at zero, so the first TickDanger runs a full scan.
	/// </summary>
	private float scanTimer;

	// Styled sprite renderers, keyed by GameObject instance id.
	private sealed class Entry {
		public SpriteRenderer sr;
		/// <summary>
		/// Material the renderer had before styling; RestoreEntry puts it back.
		/// </summary>
		public Material originalMaterial;
		/// <summary>
		/// Optional DangerObject. When present, its styled flag, edgeScale, fillMask and fillAxis
		/// override the defaults; an entry whose marker is set unstyled is skipped each tick but
		/// not removed.
		/// </summary>
		public DangerObject marker;
		// `fill` is the lagging charge 0..1, `edgeReveal` fades the edge glow in once
		// the object enters the view, `reveal` fades the whole object in.
		public float fill;
		public float reveal;
		public bool entered;
		public float edgeReveal;
		// Fill direction; for the auto axis it is locked once the charge has started.
		public Vector4 fillDir;
		public bool dirLocked;
	}

	/// <summary>
	/// Keyed by GameObject instance id, so registering the same object twice does nothing. Entries
	/// whose renderer was destroyed are pruned on each full scan.
	/// </summary>
	private readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>();
	/// <summary>
	/// Keys are collected first and removed after the loop, because a Dictionary can't be changed
	/// while it is being enumerated.
	/// </summary>
	private readonly List<int> deadKeys = new List<int>();

	/// <summary>
	/// Cached shader property ids; the names must match the properties declared in the OneBtn
	/// shaders.
	/// </summary>
	private static readonly int ID_AccentColor = Shader.PropertyToID("_AccentColor");
	private static readonly int ID_BaseColor = Shader.PropertyToID("_BaseColor");
	private static readonly int ID_GlowColor = Shader.PropertyToID("_GlowColor");
	private static readonly int ID_StyleMode = Shader.PropertyToID("_StyleMode");
	private static readonly int ID_FillMask = Shader.PropertyToID("_FillMask");
	private static readonly int ID_Intensity = Shader.PropertyToID("_Intensity");
	private static readonly int ID_BaseReadability = Shader.PropertyToID("_BaseReadability");
	private static readonly int ID_Fill = Shader.PropertyToID("_Fill");
	private static readonly int ID_FillDir = Shader.PropertyToID("_FillDir");
	private static readonly int ID_FillSoftness = Shader.PropertyToID("_FillSoftness");
	private static readonly int ID_FrontGlow = Shader.PropertyToID("_FrontGlow");
	private static readonly int ID_FeatureScale = Shader.PropertyToID("_FeatureScale");
	private static readonly int ID_EdgeWidth = Shader.PropertyToID("_EdgeWidth");
	private static readonly int ID_EdgeGlow = Shader.PropertyToID("_EdgeGlow");
	private static readonly int ID_OuterGlow = Shader.PropertyToID("_OuterGlow");
	private static readonly int ID_EnergyDensity = Shader.PropertyToID("_EnergyDensity");
	private static readonly int ID_ScrollSpeed = Shader.PropertyToID("_ScrollSpeed");
	private static readonly int ID_RevealAlpha = Shader.PropertyToID("_RevealAlpha");
	private static readonly int ID_GrowNoise = Shader.PropertyToID("_GrowNoise");
	private static readonly int ID_GrowJitter = Shader.PropertyToID("_GrowJitter");
	private static readonly int ID_EdgeReveal = Shader.PropertyToID("_EdgeReveal");

	private DangerStyleSet DangerFor(LevelType t) {
		switch(t) {
			case LevelType.Gravity: return gravityDanger;
			case LevelType.ZipZap: return zipZapDanger;
			default: return jumpDashDanger;
		}
	}

	private Texture2D GrowNoiseFor(LevelType t) {
		switch(t) {
			case LevelType.Gravity: return growNoiseGravity;
			case LevelType.ZipZap: return growNoiseZipZap;
			default: return growNoiseJumpDash;
		}
	}

	/// <summary>
	/// Unlike the layer scan, registration ignores neverStyleLayers.
	/// </summary>
	public void Register(GameObject go, DangerObject marker) {
		if(go == null) return;
		AddEntry(go, marker, false);
	}

	/// <summary>
	/// Restores the original material and drops the entry. An object that is still styled, tagged
	/// Obstacle or on a danger layer is picked up again on the next scan.
	/// </summary>
	public void Unregister(GameObject go) {
		if(go == null) return;
		int id = go.GetInstanceID();
		Entry e;
		if(entries.TryGetValue(id, out e)) {
			RestoreEntry(e);
			entries.Remove(id);
		}
	}

	public void Rescan() {
		Scan();
	}

	/// <summary>
	/// Swaps in the danger material at once with reveal, edge reveal and fill at zero, so the
	/// object starts unrevealed until TickDanger fades it in. Objects with no SpriteRenderer on the
	/// same GameObject are ignored, as are known ids. respectNeverLayer is true only for the layer
	/// scan, and even there a DangerObject overrides the exclusion.
	/// </summary>
	private void AddEntry(GameObject go, DangerObject marker, bool respectNeverLayer) {
		int id = go.GetInstanceID();
		if(entries.ContainsKey(id)) return;
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if(sr == null) return;
		if(respectNeverLayer && marker == null && (neverStyleLayers.value & (1 << go.layer)) != 0) return;
		Entry e = new Entry {
			sr = sr,
			originalMaterial = sr.sharedMaterial,
			marker = marker
		};
		if(dangerMaterial != null) {
			sr.sharedMaterial = dangerMaterial;
			sr.GetPropertyBlock(dangerBlock);
			dangerBlock.SetFloat(ID_RevealAlpha, 0f);
			dangerBlock.SetFloat(ID_EdgeReveal, 0f);
			dangerBlock.SetFloat(ID_Fill, 0f);
			sr.SetPropertyBlock(dangerBlock);
		}
		entries.Add(id, e);
	}

	/// <summary>
	/// Clearing the property block also drops any other per-renderer overrides on that renderer.
	/// </summary>
	private void RestoreEntry(Entry e) {
		if(e.sr != null) {
			e.sr.SetPropertyBlock(null);
			e.sr.sharedMaterial = e.originalMaterial;
		}
	}

	/// <summary>
	/// Full rescan in three passes: styled DangerObjects, then Obstacle-tagged objects, then every
	/// SpriteRenderer on a danger layer. Destroyed renderers are pruned afterwards and gates
	/// retinted. Every pass goes through AddEntry, so repeats are ignored.
	/// </summary>
	private void Scan() {
		foreach(DangerObject d in FindObjectsByType<DangerObject>(FindObjectsSortMode.None)) {
			if(d.styled) AddEntry(d.gameObject, d, false);
		}
		ScanTagged();
		if(dangerLayers.value != 0) {
			foreach(SpriteRenderer sr in FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None)) {
				GameObject go = sr.gameObject;
				if((dangerLayers.value & (1 << go.layer)) != 0) {
					AddEntry(go, go.GetComponent<DangerObject>(), true);
				}
			}
		}
		deadKeys.Clear();
		foreach(KeyValuePair<int, Entry> kv in entries) {
			if(kv.Value.sr == null) deadKeys.Add(kv.Key);
		}
		for(int i = 0; i < deadKeys.Count; i++) entries.Remove(deadKeys[i]);
		TintGates();
	}

	// Returns true when new tagged obstacles were added.
	private bool ScanTagged() {
		// Cheap pass run on frames between full scans, so newly spawned tagged obstacles are
		// styled without waiting up to scanInterval.
		if(!scanObstacleTag) return false;
		int before = entries.Count;
		foreach(GameObject go in GameObject.FindGameObjectsWithTag("Obstacle")) {
			if(!entries.ContainsKey(go.GetInstanceID())) {
				AddEntry(go, go.GetComponent<DangerObject>(), false);
			}
		}
		return entries.Count != before;
	}

	/// <summary>
	/// Charge is a linear ramp in world x, from the front start to completeAhead past the player,
	/// read at each object's bounds center. With the camera at x 0, halfW 8.9 and the player at -3,
	/// the front start is 5.7 and the end is -0.5, so an object centered at 2.6 has charge (5.7 -
	/// 2.6) / 6.2 = 0.5.
	/// </summary>
	private void TickDanger(float dt) {
		// Unscaled, so scans keep their interval during a hit pause.
		scanTimer -= Time.unscaledDeltaTime;
		if(scanTimer <= 0f) {
			scanTimer = scanInterval;
			Scan();
		} else if(ScanTagged()) {
			TintGates();
		}
		if(entries.Count == 0) return;
		Camera cam = ActiveCamera;
		if(cam == null) return;

		float halfW = cam.orthographicSize * cam.aspect;
		float camX = cam.transform.position.x;
		float rightEdge = camX + halfW;
		// Falls back to the camera center when there is no player.
		float playerX = camX;
		Vector3 playerPos;
		if(TryGetPlayerPosition(out playerPos)) playerX = playerPos.x;
		// Charge is 0 at the front start (inside the right edge) and 1 at completeAhead past the player.
		float frontStart = rightEdge - 2f * halfW * growStartFraction;
		float frontEnd = playerX + completeAhead;
		float span = frontStart - frontEnd;
		// Keeps the division finite when the front start meets the end.
		if(Mathf.Abs(span) < 0.001f) span = 0.001f;

		DangerStyleSet style = DangerFor(currentLevel);
		Color baseColor = dangerTintAccent ? Color.Lerp(style.baseColor, CurrentAccent, accentTintAmount) : style.baseColor;
		Texture2D noise = GrowNoiseFor(currentLevel);
		// Step capped at 0.04 s, so one long frame can't push the fades and fill far ahead.
		float step = Mathf.Min(dt, 0.04f);

		foreach(Entry e in entries.Values) {
			if(e.sr == null) continue;
			if(e.marker != null && !e.marker.styled) continue;
			Bounds b = e.sr.bounds;
			float centerX = b.center.x;
			// An object counts as entered once its left bound is within 0.05 of the right screen
			// edge, and it stays entered until NotifyRestart.
			if(!e.entered && b.min.x < rightEdge + 0.05f) e.entered = true;
			if(e.entered) {
				e.edgeReveal = Mathf.MoveTowards(e.edgeReveal, 1f, step / Mathf.Max(edgeRevealTime, 0.0001f));
			}
			float charge = Mathf.Clamp01((frontStart - centerX) / span);
			// Fill starts only once the edge glow is 75% revealed, about 0.34 s after entry at the
			// default edgeRevealTime of 0.45.
			float targetFill = e.edgeReveal > 0.75f ? Mathf.Pow(charge, fillBias) : 0f;
			e.fill = Mathf.Lerp(e.fill, targetFill, 1f - Mathf.Exp(-fillSmoothing * step));
			// Snaps within 0.001 so the exponential lag actually reaches its target.
			if(Mathf.Abs(e.fill - targetFill) < 0.001f) e.fill = targetFill;
			// Reveal counts from registration, whether or not the object is on screen yet.
			e.reveal = Mathf.MoveTowards(e.reveal, 1f, step / Mathf.Max(revealTime, 0.0001f));

			float extent = Mathf.Max(b.size.x, b.size.y);
			if(extent < 0.0001f) extent = 0.0001f;
			float edgeScale = e.marker != null ? e.marker.edgeScale : 1f;
			float edgeWidth = Mathf.Clamp(rimWorldWidth / extent * rimWidthScale * edgeScale, 0.01f, 0.4f);

			// Masked entries send fillDir (0, 0, 2, 0) together with the mask texture; every other
			// entry sends a vector chosen from its axis.
			bool masked = e.marker != null && e.marker.fillMask != null;
			if(masked) {
				e.fillDir = new Vector4(0f, 0f, 2f, 0f);
			} else {
				DangerObject.FillAxis axis = e.marker != null ? e.marker.fillAxis : DangerObject.FillAxis.FromApproach;
				// TowardScreenCenter picks +x for objects at or left of the camera center and -x
				// otherwise. The choice freezes once target fill passes 0.02, so the direction
				// can't flip while the camera scrolls past mid-charge.
				if(axis == DangerObject.FillAxis.TowardScreenCenter) {
					if(!e.dirLocked) {
						e.fillDir = new Vector4(centerX <= camX ? 1f : -1f, 0f, 0f, 0f);
						if(targetFill > 0.02f) e.dirLocked = true;
					}
				} else {
					e.fillDir = FillDirection(axis);
				}
			}

			// Every parameter is rewritten for every entry each frame, so inspector changes show
			// up live.
			e.sr.GetPropertyBlock(dangerBlock);
			dangerBlock.SetColor(ID_BaseColor, baseColor);
			dangerBlock.SetColor(ID_GlowColor, style.glowColor);
			dangerBlock.SetFloat(ID_StyleMode, (int)style.energy);
			dangerBlock.SetFloat(ID_Intensity, intensity);
			dangerBlock.SetFloat(ID_BaseReadability, baseReadability);
			dangerBlock.SetFloat(ID_Fill, e.fill);
			dangerBlock.SetVector(ID_FillDir, e.fillDir);
			dangerBlock.SetFloat(ID_FillSoftness, fillSoftness);
			dangerBlock.SetFloat(ID_FrontGlow, fillFrontGlow);
			dangerBlock.SetFloat(ID_FeatureScale, featureScale);
			dangerBlock.SetFloat(ID_EdgeWidth, edgeWidth);
			dangerBlock.SetFloat(ID_EdgeGlow, edgeGlow);
			dangerBlock.SetFloat(ID_OuterGlow, outerGlow);
			dangerBlock.SetFloat(ID_EnergyDensity, style.energyDensity);
			dangerBlock.SetFloat(ID_ScrollSpeed, style.scrollSpeed);
			dangerBlock.SetFloat(ID_RevealAlpha, e.reveal);
			dangerBlock.SetFloat(ID_EdgeReveal, e.edgeReveal);
			// Jitter is zeroed when the current mode has no noise texture.
			dangerBlock.SetFloat(ID_GrowJitter, noise != null ? growJitter : 0f);
			if(noise != null) dangerBlock.SetTexture(ID_GrowNoise, noise);
			if(masked) dangerBlock.SetTexture(ID_FillMask, e.marker.fillMask);
			e.sr.SetPropertyBlock(dangerBlock);
		}
	}

	/// <summary>
	/// Up, Down and Radial map to fixed vectors; every other axis, including the FromApproach
	/// default, sends (1, 0, 3, 0).
	/// </summary>
	private static Vector4 FillDirection(DangerObject.FillAxis axis) {
		switch(axis) {
			case DangerObject.FillAxis.Up: return new Vector4(0f, 1f, 0f, 0f);
			case DangerObject.FillAxis.Down: return new Vector4(0f, -1f, 0f, 0f);
			case DangerObject.FillAxis.Radial: return new Vector4(0f, 0f, 1f, 0f);
			default: return new Vector4(1f, 0f, 3f, 0f);
		}
	}

	#endregion

	#region Direction indicators

	// Two cues outside JumpDash: a continuous "wind" of streaks that follows the
	// vertical direction, and a burst of chevrons on each input flip.
	[Header("Direction indicators")]
	[SerializeField]
	private bool directionIndicators = true;
	/// <summary>
	/// Wind streaks emitted per second while shown.
	/// </summary>
	[SerializeField]
	private float dirSubtleRate = 14f;
	[SerializeField]
	private float dirSubtleSize = 0.07f;
	[SerializeField]
	[Range(0f, 1f)]
	private float dirSubtleAlpha = 0.26f;
	[SerializeField]
	private float dirWindStretch = 2.6f;
	[SerializeField]
	private float dirWindWidth = 0.85f;
	[SerializeField]
	private int dirStrongBurst = 10;
	[SerializeField]
	private float dirStrongSize = 0.5f;
	[SerializeField]
	[Range(0f, 1f)]
	private float dirStrongAlpha = 0.9f;
	[SerializeField]
	private float dirSpeed = 2.6f;
	/// <summary>
	/// Vertical speed needed before the smoothed velocity can change dirSign.
	/// </summary>
	[SerializeField]
	private float dirVelocityDeadzone = 0.5f;
	[SerializeField]
	private Sprite dirChevronSprite;

	private int dirSign = 1;              // +1 = upward, -1 = downward
	/// <summary>
	/// Last sign applied; a change clears both systems.
	/// </summary>
	private int dirSignPrev = 1;

	private Transform dirRoot;
	private ParticleSystem dirSubtle;
	private ParticleSystem dirStrong;
	private Material dirMaterial;
	private static Sprite arrowSprite;
	private bool dirBuilt;
	/// <summary>
	/// Set by OnPlayerInput and consumed by the next TickDirectionIndicators.
	/// </summary>
	private bool dirStrongPending;

	/// <summary>
	/// Only requires being alive; callers check the JumpDash exclusion separately.
	/// </summary>
	private bool DirModeActive => !isDead;

	/// <summary>
	/// Built once the player exists and Sprites/Default is found. The arrow material takes its
	/// texture from the chevron sprite, using the custom one when assigned. The strong system
	/// starts at once but has zero emission rate, so it shows only what Emit bursts.
	/// </summary>
	private void BuildDirectionIndicators() {
		if(!directionIndicators || dirBuilt) return;
		Vector3 playerPos;
		if(!TryGetPlayerPosition(out playerPos)) return; // retry until the player exists
		var shader = Shader.Find("Sprites/Default");
		if(shader == null) return;
		dirMaterial = new Material(shader);
		Sprite sp = dirChevronSprite != null ? dirChevronSprite : ArrowSprite();
		dirMaterial.mainTexture = sp.texture;
		dirRoot = new GameObject("VFX_DirIndicators").transform;
		dirRoot.SetParent(transform, false);
		dirSubtle = MakeWindSystem("DirDraft");
		dirStrong = MakeArrowSystem("DirStrong");
		dirStrong.Play();
		dirBuilt = true;
	}

	private Material dirWindFallback;
	/// <summary>
	/// Picks the first available of the glow material in particleMats, the particle material, or a
	/// lazily made soft-dot material; it falls back to the arrow material only when Sprites/Default
	/// is missing.
	/// </summary>
	private Material WindMaterial() {
		if(particleMats != null && particleMats.glow != null) return particleMats.glow;
		if(particleMaterial != null) return particleMaterial;
		if(dirWindFallback == null) {
			var shader = Shader.Find("Sprites/Default");
			if(shader == null) return dirMaterial; // last resort: the arrow material
			dirWindFallback = new Material(shader);
			dirWindFallback.mainTexture = FallbackDot().texture;
		}
		return dirWindFallback;
	}

	/// <summary>
	/// Looping world-space drift. Particles spawn in a box around the player with no start speed
	/// and move only by velocity over lifetime, so once emitted they stay behind as the player
	/// moves on. Stretch rendering with velocityScale 0 gives them a fixed stretch set by
	/// dirWindStretch.
	/// </summary>
	private ParticleSystem MakeWindSystem(string name) {
		var go = new GameObject(name);
		go.transform.SetParent(dirRoot, false);
		var ps = go.AddComponent<ParticleSystem>();
		var main = ps.main;
		main.playOnAwake = false;
		main.loop = true;
		main.simulationSpace = ParticleSystemSimulationSpace.World;
		main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.65f);
		main.startSpeed = 0f; // motion comes from velocity over lifetime
		main.startSize = dirSubtleSize;
		main.maxParticles = 150;
		var em = ps.emission;
		em.rateOverTime = dirSubtleRate;
		var shape = ps.shape;
		shape.shapeType = ParticleSystemShapeType.Box;
		shape.scale = new Vector3(dirWindWidth, 0.3f, 0.01f);
		// Drift back and along Y; the sign is applied in OrientWind.
		var vel = ps.velocityOverLifetime;
		vel.enabled = true;
		vel.space = ParticleSystemSimulationSpace.World;
		vel.x = new ParticleSystem.MinMaxCurve(-0.5f, -0.1f);
		vel.y = new ParticleSystem.MinMaxCurve(dirSpeed * 0.55f, dirSpeed * 1.25f);
		vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
		// Fade in, then a long fade out.
		var col = ps.colorOverLifetime;
		col.enabled = true;
		var wGrad = new Gradient();
		wGrad.SetKeys(
			new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
			new[] {
				new GradientAlphaKey(0f, 0f),
				new GradientAlphaKey(1f, 0.3f),
				new GradientAlphaKey(0f, 1f)
			});
		col.color = new ParticleSystem.MinMaxGradient(wGrad);
		var r = go.GetComponent<ParticleSystemRenderer>();
		r.material = WindMaterial();
		// Stretched along the particle's motion.
		r.renderMode = ParticleSystemRenderMode.Stretch;
		r.velocityScale = 0f;
		r.lengthScale = dirWindStretch;
		r.sortingOrder = 12;
		return ps;
	}

	/// <summary>
	/// Local-space burst system: chevrons ride along with dirRoot, which follows the player, and
	/// move along its local y. OrientArrows later sets the speed and sign.
	/// </summary>
	private ParticleSystem MakeArrowSystem(string name) {
		var go = new GameObject(name);
		go.transform.SetParent(dirRoot, false);
		var ps = go.AddComponent<ParticleSystem>();
		var main = ps.main;
		main.playOnAwake = false;
		main.loop = true;
		main.simulationSpace = ParticleSystemSimulationSpace.Local;
		main.startLifetime = 0.4f;
		main.startSpeed = 0f;
		main.startSize = dirStrongSize;
		main.maxParticles = 150;
		var em = ps.emission;
		em.rateOverTime = 0f; // burst-only via Emit
		var shape = ps.shape;
		shape.shapeType = ParticleSystemShapeType.Box;
		shape.scale = new Vector3(0.5f, 0.05f, 0.01f);
		var vel = ps.velocityOverLifetime;
		vel.enabled = true;
		vel.space = ParticleSystemSimulationSpace.Local;
		vel.x = 0f;
		vel.y = dirSpeed;
		vel.z = 0f;
		var col = ps.colorOverLifetime;
		col.enabled = true;
		var aGrad = new Gradient();
		aGrad.SetKeys(
			new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
			new[] {
				new GradientAlphaKey(0f, 0f),
				new GradientAlphaKey(1f, 0.25f),
				new GradientAlphaKey(0f, 1f)
			});
		col.color = new ParticleSystem.MinMaxGradient(aGrad);
		var r = go.GetComponent<ParticleSystemRenderer>();
		r.material = dirMaterial;
		r.renderMode = ParticleSystemRenderMode.Billboard;
		r.sortingOrder = 12;
		return ps;
	}

	// Wind: accent color, drift and offset follow the current sign.
	private void OrientWind(ParticleSystem ps, float alpha) {
		// Runs every tick; the new start color affects only particles emitted afterwards, while
		// existing streaks keep theirs.
		var main = ps.main;
		Color c = CurrentAccent;
		c.a = alpha;
		main.startColor = c;
		var vel = ps.velocityOverLifetime;
		vel.y = new ParticleSystem.MinMaxCurve(dirSign * dirSpeed * 0.55f, dirSign * dirSpeed * 1.25f);
		ps.transform.localPosition = new Vector3(0f, dirSign * 0.25f, 0f);
	}

	// Arrows: chevron rotated to point along the current sign.
	private void OrientArrows(ParticleSystem ps, float alpha) {
		var main = ps.main;
		// Rotates chevrons by pi radians, which is 180 degrees, when pointing down, because the
		// arrow texture points up.
		main.startRotation = dirSign > 0 ? 0f : Mathf.PI;
		Color c = CurrentAccent;
		c.a = alpha;
		main.startColor = c;
		var vel = ps.velocityOverLifetime;
		// Chevrons move at 1.6 times dirSpeed, faster than the wind's 0.55–1.25 range.
		vel.y = new ParticleSystem.MinMaxCurve(dirSign * dirSpeed * 1.6f);
	}

	/// <summary>
	/// Builds lazily, then keeps dirRoot on the player, updates dirSign from vertical velocity
	/// unless a tap flip is pending, and clears both systems on any sign change so no particles
	/// keep moving the old way. Wind shows only while alive and outside JumpDash. A pending burst
	/// is consumed even when hidden, so taps made in JumpDash never queue up.
	/// </summary>
	private void TickDirectionIndicators(float dt) {
		if(!directionIndicators) return;
		if(!dirBuilt) {
			BuildDirectionIndicators();
			return;
		}
		Vector3 pos;
		if(TryGetPlayerPosition(out pos)) dirRoot.position = pos;
		// Follow the vertical velocity unless an input flip is waiting to be shown.
		if(!dirStrongPending) {
			if(playerVel.y > dirVelocityDeadzone) dirSign = 1;
			else if(playerVel.y < -dirVelocityDeadzone) dirSign = -1;
		}
		if(dirSign != dirSignPrev) {
			dirSubtle.Clear(); // no wrong-way leftovers
			dirStrong.Clear();
			dirSignPrev = dirSign;
		}
		bool show = DirModeActive && currentLevel != LevelType.JumpDash;
		OrientWind(dirSubtle, dirSubtleAlpha);
		var subtleEm = dirSubtle.emission;
		subtleEm.enabled = show;
		// Turning off emission and stopping lets existing streaks finish instead of vanishing.
		if(show && !dirSubtle.isPlaying) dirSubtle.Play();
		else if(!show && dirSubtle.isPlaying) dirSubtle.Stop();
		if(dirStrongPending) {
			dirStrongPending = false;
			if(show) {
				OrientArrows(dirStrong, dirStrongAlpha);
				dirStrong.Emit(dirStrongBurst);
			}
		}
	}

	// 48px chevron pointing up, soft edges.
	private static Sprite ArrowSprite() {
		if(arrowSprite != null) return arrowSprite;
		const int size = 48;
		Texture2D tex = new Texture2D(size, size);
		tex.wrapMode = TextureWrapMode.Clamp;
		Color[] px = new Color[size * size];
		for(int y = 0; y < size; y++) {
			for(int x = 0; x < size; x++) {
				float fx = (x + 0.5f) / size;
				float fy = (y + 0.5f) / size;
				float a = 0f;
				// Only rows between 18% and 86% of the height are drawn. Each arm's distance from
				// the center column shrinks linearly from 0.42 at the bottom row to 0 at the top,
				// which forms an upward chevron.
				if(fy >= 0.18f && fy <= 0.86f) {
					float armX = 0.42f * (0.86f - fy) / 0.68f;
					float dx = Mathf.Abs(fx - 0.5f);
					// Stroke alpha falls off over 0.11 of the width from the arm line, and the
					// ends term fades the first and last 0.06 of the height.
					float stroke = 1f - Mathf.SmoothStep(0f, 0.11f, Mathf.Abs(dx - armX));
					float ends = Mathf.SmoothStep(0f, 0.06f, fy - 0.18f) * Mathf.SmoothStep(0f, 0.06f, 0.86f - fy);
					a = Mathf.Clamp01(stroke) * ends;
				}
				px[y * size + x] = new Color(1f, 1f, 1f, a);
			}
		}
		tex.SetPixels(px);
		tex.Apply();
		arrowSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 48f);
		return arrowSprite;
	}

	#endregion

	#region UX juice

	[Header("UX juice")]
	[SerializeField]
	private float modeSwapShake = 0.35f;
	[SerializeField]
	private float modeSwapPunch = 0.25f;
	[SerializeField]
	private float modeSwapChroma = 0.25f;
	[SerializeField]
	private float modeSwapBloom = 0.30f;

	[Space]
	[SerializeField]
	private float jumpPadShake = 0.16f;
	[SerializeField]
	private float jumpPadPunch = 0.1f;
	[SerializeField]
	private float jumpPadChroma = 0.15f;
	[SerializeField]
	private float jumpPadJerkThreshold = 7f;
	[SerializeField]
	private float jumpPadCooldown = 0.12f;

	[Space]
	[SerializeField]
	private float deathChroma = 0.5f;
	[SerializeField]
	private float deathBloom = 0.5f;

	private float jumpPadCooldownLeft;
	private Vector2 lastRawVel;
	private bool hasRawVel;

	/// <summary>
	/// Fired by TickPalette only on real swaps after the first poll.
	/// </summary>
	private void OnModeSwap() {
		AddShake(modeSwapShake, modeSwapPunch);
		PPImpulse(modeSwapChroma, modeSwapBloom);
		TintGates();
	}

	/// <summary>
	/// The public hooks share the cooldown with automatic detection, so a caller and the scripted
	/// edge in the same frame trigger one response.
	/// </summary>
	public void NotifyJumpPad() => JumpPadResponse();

	public void NotifyJumpPad(Vector3 worldPos) => JumpPadResponse();

	private void JumpPadResponse() {
		if(jumpPadCooldownLeft > 0f) return;
		jumpPadCooldownLeft = jumpPadCooldown;
		AddShake(jumpPadShake, jumpPadPunch);
		PPImpulse(jumpPadChroma, 0f);
	}

	// While scripted, a sudden change in raw velocity also counts as a jump pad hit.
	private void DetectJumpPadJerk(Vector3 pos, float dt) {
		// The cooldown ticks here, inside TrackPlayer, so it counts down only while a player
		// exists and a previous position is known.
		jumpPadCooldownLeft = Mathf.Max(0f, jumpPadCooldownLeft - dt);
		if(dt <= 0f) return;
		// Unsmoothed per-frame velocity, unlike playerVel: falling at -3 and then launched to +6
		// is a change of 9, above the default threshold of 7.
		Vector2 rawVel = (Vector2)(pos - lastPlayerPos) / dt;
		if(hasRawVel && isScripted && (rawVel - lastRawVel).magnitude > jumpPadJerkThreshold) {
			JumpPadResponse();
		}
		lastRawVel = rawVel;
		hasRawVel = true;
	}

	/// <summary>
	/// Combines shake, a chroma and bloom impulse that reuses the death values, the current mode's
	/// impact burst at the hit point, and a hit pause that restarts rather than stacking.
	/// </summary>
	public void NotifyObstacleHit(Vector3 worldPos) {
		AddShake(hitShake, hitPunch);
		PPImpulse(deathChroma, deathBloom);
		ParticleRig r = CurrentRig();
		if(r != null && r.impact != null) {
			r.impact.transform.position = worldPos;
			r.impact.Play();
		}
		if(hitPauseEnabled) {
			if(hitPauseRoutine != null) StopCoroutine(hitPauseRoutine);
			hitPauseRoutine = StartCoroutine(HitPauseRoutine());
		}
	}

	/// <summary>
	/// Returns every per-run effect to its starting state: shake and time scale, tracking, death
	/// and spawn flags, sprite swap, orientation, each danger entry's fill and reveal, and the
	/// collect flight, then rescans. With hasLastPlayer false, the next TrackPlayer only records
	/// the position, so a respawn jump isn't read as speed or a jump pad jerk.
	/// </summary>
	public void NotifyRestart() {
		trauma = 0f;
		traumaPunch = 0f;
		shakeOffset = Vector3.zero;
		punchSize = 0f;
		Time.timeScale = 1f;
		if(hitPauseRoutine != null) {
			StopCoroutine(hitPauseRoutine);
			hitPauseRoutine = null;
		}
		hasLastPlayer = false;
		// A restart starts alive, so the engines relight below; a player still dead is a new edge.
		isDead = false;
		wasDead = false;
		spawnPlayed = false;
		spriteShown = false;
		spriteFade = 0f;
		playerVisualAngle = 0f;
		orientVel = Vector2.zero;
		if(spriteGhost != null) spriteGhost.enabled = false;
		foreach(Entry e in entries.Values) {
			e.dirLocked = false;
			e.fill = 0f;
			e.entered = false;
			e.edgeReveal = 0f;
			e.reveal = 0f;
		}
		// Relights the engine now that isDead is false, but only once the rigs exist.
		if(particlesBuilt) OnLevelChanged();
		ResetCollectFlight();
		Scan();
	}

	#endregion

	#region Post-processing (URP Volume overrides)

	// Events only push impulses; the impulses decay and the overrides ease toward
	// baseline + impulse.
	[Header("Post-processing (URP Volume)")]
	[SerializeField]
	private bool drivePostProcessing = true;
	[SerializeField]
	private float ppResponse = 12f;
	[SerializeField]
	private float ppImpulseDecay = 4f;
	[SerializeField]
	private Volume postVolume;
	[SerializeField]
	private float chromaBaseline;
	[SerializeField]
	private float bloomBaseline;

	private ChromaticAberration ppChromaComp;
	private Bloom ppBloomComp;
	private bool ppResolved;
	private bool ppTriedOnce;
	private float ppRetryTimer;
	private float chromaImpulse;
	private float bloomImpulse;
	private float ppChroma;
	private float ppBloom;

	/// <summary>
	/// Impulses take the maximum, not the sum, so repeated events never exceed the largest single
	/// request.
	/// </summary>
	public void PPImpulse(float chroma, float bloom) {
		chromaImpulse = Mathf.Max(chromaImpulse, chroma);
		bloomImpulse = Mathf.Max(bloomImpulse, bloom);
	}

	/// <summary>
	/// Resolved when either override exists in the profile; with neither, TickPostProcess retries
	/// every second.
	/// </summary>
	private void ResolvePostProcessing() {
		ppTriedOnce = true;
		if(!drivePostProcessing) return;
		if(postVolume == null) postVolume = FindFirstObjectByType<Volume>();
		if(postVolume == null || postVolume.profile == null) return;
		postVolume.profile.TryGet(out ppChromaComp);
		postVolume.profile.TryGet(out ppBloomComp);
		ppResolved = ppChromaComp != null || ppBloomComp != null;
	}

	/// <summary>
	/// Two exponential stages: impulses decay toward zero, and the applied values chase baseline
	/// plus impulse at ppResponse, which softens the start of each kick. Chroma is clamped to 0..1,
	/// and bloom only at zero.
	/// </summary>
	private void TickPostProcess(float dt) {
		if(!drivePostProcessing) return;
		if(!ppResolved) {
			ppRetryTimer -= dt;
			// ppTriedOnce makes the first call try at once; later failures wait for the retry
			// timer.
			if(!ppTriedOnce || ppRetryTimer <= 0f) {
				ppRetryTimer = 1f; // retry once per second
				ResolvePostProcessing();
			}
			if(!ppResolved) return;
		}
		float decay = 1f - Mathf.Exp(-ppImpulseDecay * dt);
		chromaImpulse = Mathf.Lerp(chromaImpulse, 0f, decay);
		bloomImpulse = Mathf.Lerp(bloomImpulse, 0f, decay);
		float chromaTarget = chromaBaseline + chromaImpulse;
		float bloomTarget = bloomBaseline + bloomImpulse;
		float response = 1f - Mathf.Exp(-ppResponse * dt);
		ppChroma = Mathf.Lerp(ppChroma, chromaTarget, response);
		ppBloom = Mathf.Lerp(ppBloom, bloomTarget, response);
		if(ppChromaComp != null) ppChromaComp.intensity.Override(Mathf.Clamp01(ppChroma));
		if(ppBloomComp != null) ppBloomComp.intensity.Override(Mathf.Max(0f, ppBloom));
	}

	#endregion

	#region Collectibles

	[Header("Collectible pickup")]
	[SerializeField]
	private RectTransform collectibleCounter;
	[SerializeField]
	// Sprite for the motes that fly to the counter (soft dot when empty).
	private Sprite collectMoteSprite;
	[SerializeField]
	private Color collectMoteColor = new Color(1f, 0.83f, 0.32f, 1f);
	/// <summary>
	/// Motes per pickup; at least one is spawned even at zero.
	/// </summary>
	[SerializeField]
	private int collectMoteCount = 8;
	[SerializeField]
	private float collectMoteSize = 26f;             // px in the counter's canvas
	[SerializeField]
	private float collectBurstRadius = 60f;          // px out from the pickup point
	[SerializeField]
	private float collectBurstTime = 0.14f;          // throw-off from the pickup point
	[SerializeField]
	private float collectHangTime = 0.05f;           // hold at the apex before the flight
	[SerializeField]
	private float collectFlightTime = 0.4f;          // accelerating flight to the counter
	[SerializeField]
	private float collectFlightStagger = 0.14f;      // random extra hold per mote
	[SerializeField]
	private float collectArc = 70f;                  // peak sideways bend of the flight
	[SerializeField]
	private float collectPopTime = 0.12f;            // pop at the counter
	[SerializeField]
	private float collectPopScale = 1.9f;
	[Space]
	[SerializeField]
	private float counterPunch = 0.4f;               // extra counter scale at a full punch
	[SerializeField]
	private float counterSettle = 6f;                // punch decay per second
	[Space]
	[SerializeField]
	private AudioSource collectAudioSource;
	[SerializeField]
	private AudioClip collectClackSfx;
	[SerializeField]
	private float collectClackPitchStep = 0.06f;
	/// <summary>
	/// Seconds without an arrival after which the rising clack pitch drops back to normal.
	/// </summary>
	[SerializeField]
	private float collectClackPitchReset = 0.35f;
	[SerializeField]
	private float collectScanInterval = 0.4f;

	/// <summary>
	/// Lifecycle order is Burst, Hang, Fly, Pop, then Idle; Idle motes are pooled for reuse.
	/// </summary>
	private enum MoteState {
		Idle,
		Burst,
		Hang,
		Fly,
		Pop
	}

	private sealed class FlyMote {
		public RectTransform rt;
		public Image img;
		public MoteState state;
		public Vector2 originS;   // screen-space points
		public Vector2 apexS;
		public Vector2 targetS;
		/// <summary>
		/// Unit perpendicular to the apex-to-target line, on a random side.
		/// </summary>
		public Vector2 arcDirS;
		public float arc;
		public float burst;
		public float hang;
		public float fly;
		public float pop;
		/// <summary>
		/// Seconds in the current state, reset on each transition.
		/// </summary>
		public float age;
		public float size;
		public Color color;
	}

	/// <summary>
	/// Tracks one collectible's renderer; a pickup is inferred when its SpriteRenderer goes from
	/// enabled to disabled.
	/// </summary>
	private sealed class CoinNode {
		public Transform tr;
		public SpriteRenderer sr;
		public bool visible;
	}

	/// <summary>
	/// Keyed by component instance id and cleared on restart, so the next scan starts fresh.
	/// </summary>
	private readonly Dictionary<int, CoinNode> coinNodes = new Dictionary<int, CoinNode>();
	private readonly List<int> coinDead = new List<int>();
	private readonly List<FlyMote> flyMotes = new List<FlyMote>();
	private Vector3 counterBaseScale = Vector3.one;

	private RectTransform flightRoot;
	private Canvas flightCanvas;
	private RectTransform flightCanvasRect;
	private Camera flightUICam;
	private bool counterBaseCaptured;
	private float counterPunchLevel;
	private float collectScanTimer;
	private float clackPitch;
	private float clackIdle;
	/// <summary>
	/// Last count read from GameManager; any rise not covered by watched coins spawns flights from
	/// the player.
	/// </summary>
	private int lastCollectibleCount;
	/// <summary>
	/// False until the first read, so a count that already exists at startup or restart spawns no
	/// flights.
	/// </summary>
	private bool collectCountSynced;

	/// <summary>
	/// Two detection paths each frame. Watched coins whose renderer turned off spawn flights from
	/// their own position, and any further rise in the game's count spawns flights from the player.
	/// If the count rose by 2 and one coin was seen vanishing, one extra flight starts at the
	/// player.
	/// </summary>
	private void TickCollectibles(float dt) {
		if(collectibleCounter == null) return;
		if(!counterBaseCaptured) {
			counterBaseScale = collectibleCounter.localScale;
			counterBaseCaptured = true;
		}
		collectScanTimer -= dt;
		if(collectScanTimer <= 0f) {
			collectScanTimer = collectScanInterval;
			ScanCollectibles();
		}

		// A coin whose renderer just turned off was picked up: fly from where it was.
		int spawned = 0;
		coinDead.Clear();
		foreach(KeyValuePair<int, CoinNode> kv in coinNodes) {
			CoinNode coin = kv.Value;
			if(coin.tr == null || coin.sr == null) {
				coinDead.Add(kv.Key);
				continue;
			}
			bool visibleNow = coin.sr.enabled;
			// Only a visible-to-hidden edge counts, and only when a flight actually spawned; any
			// other pickup falls through to the player path below.
			if(coin.visible && !visibleNow && SpawnCoinFlight(coin.tr.position)) spawned++;
			coin.visible = visibleNow;
		}
		for(int i = 0; i < coinDead.Count; i++) coinNodes.Remove(coinDead[i]);

		// Pickups not seen above fly from the player.
		GameManager gm = GameManager.instance;
		if(gm != null) {
			int count = gm.getCollectibleCount();
			if(!collectCountSynced) {
				lastCollectibleCount = count;
				collectCountSynced = true;
			}
			// A drop in the count gives a negative result, which spawns nothing.
			int missing = count - lastCollectibleCount - spawned;
			lastCollectibleCount = count;
			Vector3 playerPos;
			if(missing > 0 && TryGetPlayerPosition(out playerPos)) {
				for(int i = 0; i < missing; i++) SpawnCoinFlight(playerPos);
			}
		}

		clackIdle += dt;
		if(clackIdle > collectClackPitchReset) clackPitch = 0f;
		TickFlyMotes(dt);
		TickCounterPunch(dt);
	}

	/// <summary>
	/// Includes inactive objects, so coins disabled at load are tracked. Known ids are skipped, and
	/// a coin without a SpriteRenderer is stored but dropped on the next tick.
	/// </summary>
	private void ScanCollectibles() {
		foreach(CollectibleScript c in FindObjectsByType<CollectibleScript>(FindObjectsInactive.Include, FindObjectsSortMode.None)) {
			int id = c.GetInstanceID();
			if(coinNodes.ContainsKey(id)) continue;
			SpriteRenderer sr = c.GetComponent<SpriteRenderer>();
			coinNodes.Add(id, new CoinNode {
				tr = c.transform,
				sr = sr,
				visible = sr != null && sr.enabled
			});
		}
	}

	/// <summary>
	/// Creates, once, a full-stretch container on the counter's root canvas, drawn last so motes
	/// appear over the rest of that canvas. Overlay canvases pass a null camera to the screen and
	/// world conversions; other canvases pass their world camera.
	/// </summary>
	private bool ResolveFlightCanvas() {
		if(flightRoot != null) return true;
		if(collectibleCounter == null) return false;
		Canvas canvas = collectibleCounter.GetComponentInParent<Canvas>();
		if(canvas == null) return false;
		flightCanvas = canvas.rootCanvas;
		flightCanvasRect = flightCanvas.transform as RectTransform;
		flightUICam = flightCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : flightCanvas.worldCamera;
		GameObject go = new GameObject("VFX_CollectFlight", typeof(RectTransform));
		flightRoot = go.GetComponent<RectTransform>();
		flightRoot.SetParent(flightCanvas.transform, false);
		flightRoot.anchorMin = Vector2.zero;
		flightRoot.anchorMax = Vector2.one;
		flightRoot.offsetMin = Vector2.zero;
		flightRoot.offsetMax = Vector2.zero;
		flightRoot.pivot = new Vector2(0.5f, 0.5f);
		flightRoot.localScale = Vector3.one;
		flightRoot.SetAsLastSibling();
		return true;
	}

	/// <summary>
	/// Converts the pickup to screen space and returns false when the canvas or camera is missing
	/// or the point is behind the camera. Motes spread evenly around a circle with ±0.45 rad of
	/// jitter: with 8 motes the base angles are 45° apart, and each flies out 55–100% of
	/// collectBurstRadius.
	/// </summary>
	private bool SpawnCoinFlight(Vector3 worldPos) {
		if(!ResolveFlightCanvas() || ActiveCamera == null) return false;
		if(ActiveCamera.WorldToViewportPoint(worldPos).z < 0f) return false;
		Vector2 from = ActiveCamera.WorldToScreenPoint(worldPos);
		Vector2 to = RectTransformUtility.WorldToScreenPoint(flightUICam, collectibleCounter.position);
		int count = Mathf.Max(1, collectMoteCount);
		for(int i = 0; i < count; i++) {
			FlyMote mote = GetFreeMote();
			float angle = (float)i / count * Mathf.PI * 2f + UnityEngine.Random.Range(-0.45f, 0.45f);
			float radius = collectBurstRadius * UnityEngine.Random.Range(0.55f, 1f);
			mote.originS = from;
			mote.apexS = from + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
			mote.targetS = to + UnityEngine.Random.insideUnitCircle * 8f;
			Vector2 dir = mote.targetS - mote.apexS;
			dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
			// Perpendicular to the flight line, left or right at random, so the flight bows
			// sideways.
			mote.arcDirS = new Vector2(-dir.y, dir.x) * (UnityEngine.Random.value < 0.5f ? 1f : -1f);
			mote.arc = collectArc * UnityEngine.Random.Range(0.6f, 1.2f);
			mote.burst = collectBurstTime * UnityEngine.Random.Range(0.85f, 1.15f);
			mote.hang = collectHangTime + UnityEngine.Random.Range(0f, collectFlightStagger);
			mote.fly = collectFlightTime * UnityEngine.Random.Range(0.85f, 1.15f);
			mote.pop = collectPopTime;
			mote.age = 0f;
			mote.size = collectMoteSize * UnityEngine.Random.Range(0.8f, 1.2f);
			mote.color = collectMoteColor;
			mote.state = MoteState.Burst;
			ActivateMote(mote);
		}
		return true;
	}

	/// <summary>
	/// Linear search for an Idle mote; otherwise it adds a new inactive Image under flightRoot, so
	/// the pool only grows.
	/// </summary>
	private FlyMote GetFreeMote() {
		for(int i = 0; i < flyMotes.Count; i++) {
			if(flyMotes[i].state == MoteState.Idle) return flyMotes[i];
		}
		GameObject go = new GameObject("Mote", typeof(RectTransform), typeof(Image));
		RectTransform rt = go.GetComponent<RectTransform>();
		rt.SetParent(flightRoot, false);
		rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
		rt.pivot = new Vector2(0.5f, 0.5f);
		Image img = go.GetComponent<Image>();
		// With raycastTarget off, motes never block clicks on the UI underneath.
		img.raycastTarget = false;
		FlyMote mote = new FlyMote {
			rt = rt,
			img = img,
			state = MoteState.Idle
		};
		go.SetActive(false);
		flyMotes.Add(mote);
		return mote;
	}

	private void ActivateMote(FlyMote m) {
		m.img.sprite = collectMoteSprite != null ? collectMoteSprite : FallbackDot();
		m.img.color = m.color;
		m.rt.sizeDelta = new Vector2(m.size, m.size);
		m.rt.localScale = Vector3.one;
		m.rt.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
		m.rt.gameObject.SetActive(true);
		PlaceMote(m, m.originS);
	}

	/// <summary>
	/// Maps a screen point onto the canvas plane; a point that can't be mapped leaves the mote
	/// where it was.
	/// </summary>
	private void PlaceMote(FlyMote m, Vector2 screenPoint) {
		Vector3 world;
		if(RectTransformUtility.ScreenPointToWorldPointInRectangle(flightCanvasRect, screenPoint, flightUICam, out world)) {
			m.rt.position = world;
		}
	}

	/// <summary>
	/// Advances each active mote through its states with scaled dt, so motes slow down during a hit
	/// pause.
	/// </summary>
	private void TickFlyMotes(float dt) {
		for(int i = 0; i < flyMotes.Count; i++) {
			FlyMote m = flyMotes[i];
			if(m.state == MoteState.Idle) continue;
			m.age += dt;
			switch(m.state) {
				case MoteState.Burst: {
					float t = Mathf.Clamp01(m.age / Mathf.Max(m.burst, 0.0001f));
					float ease = 1f - (1f - t) * (1f - t); // ease-out
					PlaceMote(m, Vector2.LerpUnclamped(m.originS, m.apexS, ease));
					if(t >= 1f) {
						m.state = MoteState.Hang;
						m.age = 0f;
					}
					break;
				}
				case MoteState.Hang:
					PlaceMote(m, m.apexS);
					if(m.age >= m.hang) {
						m.state = MoteState.Fly;
						m.age = 0f;
					}
					break;
				case MoteState.Fly: {
					float t = Mathf.Clamp01(m.age / Mathf.Max(m.fly, 0.0001f));
					float ease = t * t; // ease-in
					// The position eases in along the straight line while a sine bulge peaks
					// mid-flight at arc units sideways and returns to zero, so the mote lands
					// exactly on its target.
					Vector2 p = Vector2.LerpUnclamped(m.apexS, m.targetS, ease) + m.arcDirS * (m.arc * Mathf.Sin(t * Mathf.PI));
					PlaceMote(m, p);
					float s = Mathf.Lerp(1f, 0.8f, t);
					m.rt.localScale = new Vector3(s, s, 1f);
					if(t >= 1f) {
						m.state = MoteState.Pop;
						m.age = 0f;
						// Every arrival clacks, so one pickup with 8 motes gives 8 clacks at
						// rising pitch.
						Clack();
					}
					break;
				}
				// Pop: grows from 0.8 to collectPopScale while fading out, then returns to the
				// pool.
				default: {
					float t = Mathf.Clamp01(m.age / Mathf.Max(m.pop, 0.0001f));
					PlaceMote(m, m.targetS);
					float s = Mathf.Lerp(0.8f, collectPopScale, t);
					m.rt.localScale = new Vector3(s, s, 1f);
					Color c = m.color;
					c.a = m.color.a * (1f - t);
					m.img.color = c;
					if(t >= 1f) {
						m.state = MoteState.Idle;
						m.rt.gameObject.SetActive(false);
					}
					break;
				}
			}
		}
	}

	// Mote arrived: punch the counter and play the clack with a rising pitch.
	private void Clack() {
		// Pitch climbs by collectClackPitchStep per arrival, up to +0.6; TickCollectibles resets
		// it after collectClackPitchReset seconds without an arrival.
		counterPunchLevel = 1f;
		clackIdle = 0f;
		if(collectAudioSource != null && collectClackSfx != null) {
			collectAudioSource.pitch = 1f + clackPitch;
			collectAudioSource.PlayOneShot(collectClackSfx);
			clackPitch = Mathf.Min(clackPitch + collectClackPitchStep, 0.6f);
		}
	}

	/// <summary>
	/// Counter scale eases linearly from 1 + counterPunch back to its captured base; at settle 6 a
	/// full punch lasts about 0.17 s.
	/// </summary>
	private void TickCounterPunch(float dt) {
		if(collectibleCounter == null || !counterBaseCaptured || counterPunchLevel <= 0f) return;
		counterPunchLevel = Mathf.MoveTowards(counterPunchLevel, 0f, dt * counterSettle);
		collectibleCounter.localScale = counterBaseScale * (1f + counterPunch * counterPunchLevel);
		if(counterPunchLevel <= 0f) collectibleCounter.localScale = counterBaseScale;
	}

	/// <summary>
	/// Hides every mote in flight, restores the counter, forgets the watched coins and unsyncs the
	/// count, so the next tick rescans and re-reads without spawning flights.
	/// </summary>
	private void ResetCollectFlight() {
		for(int i = 0; i < flyMotes.Count; i++) {
			if(flyMotes[i].state == MoteState.Idle) continue;
			flyMotes[i].state = MoteState.Idle;
			if(flyMotes[i].rt != null) flyMotes[i].rt.gameObject.SetActive(false);
		}
		counterPunchLevel = 0f;
		clackPitch = 0f;
		clackIdle = 0f;
		if(collectibleCounter != null && counterBaseCaptured) collectibleCounter.localScale = counterBaseScale;
		coinNodes.Clear();
		collectScanTimer = 0f;
		collectCountSynced = false;
	}

	#endregion

	#region Player tracking

	[Header("References")]
	[SerializeField]
	private Camera explicitCamera;

	/// <summary>
	/// Cached by TryGetPlayerPosition on first success; many ticks treat null as meaning no player
	/// yet.
	/// </summary>
	private Transform playerTr;
	private float lastPlayerX;
	private bool hasLastPlayer;
	/// <summary>
	/// Smoothed forward speed in units per second, used for scroll speed and trail width.
	/// </summary>
	private float playerSpeedX;
	private Vector2 playerVel;
	private Vector3 lastPlayerPos;

	/// <summary>
	/// Once cached, the transform is used until it is destroyed; Unity's null check on a destroyed
	/// Transform then makes the next call look the player up again.
	/// </summary>
	public bool TryGetPlayerPosition(out Vector3 pos) {
		if(playerTr != null) { pos = playerTr.position; return true; }
		GameManager gm = GameManager.instance;
		if(gm != null && gm.getPlayer() != null) {
			playerTr = gm.getPlayer().transform;
			pos = playerTr.position;
			return true;
		}
		pos = Vector3.zero;
		return false;
	}

	/// <summary>
	/// Keeps the current camera while it is active and enabled; otherwise walks the fallback chain
	/// each Update, ending at Camera.main, which may also be null.
	/// </summary>
	private void EnsureCamera() {
		if(ActiveCamera != null && ActiveCamera.isActiveAndEnabled) return;
		if(explicitCamera != null) { ActiveCamera = explicitCamera; return; }
		if(targetCamera != null) { ActiveCamera = targetCamera; return; }
		GameManager gm = GameManager.instance;
		if(gm != null && gm.getCam() != null) {
			Camera cam = gm.getCam().GetComponent<Camera>();
			if(cam != null) { ActiveCamera = cam; return; }
		}
		ActiveCamera = Camera.main;
	}

	// Smoothed player velocity from frame-to-frame movement.
	private void TrackPlayer(float dt) {
		Vector3 pos;
		if(!TryGetPlayerPosition(out pos)) return;
		// Smoothing factor 1 - exp(-10 dt): at 60 fps each frame moves about 15% toward the raw
		// speed. The first frame after a start or restart only records the position.
		if(hasLastPlayer && dt > 0f) {
			float k = 1f - Mathf.Exp(-10f * dt);
			float speedX = (pos.x - lastPlayerX) / dt;
			playerSpeedX = Mathf.Lerp(playerSpeedX, speedX, k);
			playerVel = Vector2.Lerp(playerVel, (Vector2)(pos - lastPlayerPos) / dt, k);
			DetectJumpPadJerk(pos, dt);
		}
		lastPlayerX = pos.x;
		lastPlayerPos = pos;
		hasLastPlayer = true;
	}

	#endregion

	#region Lifecycle

	/// <summary>
	/// Seeds the eased colors from the JumpDash palette so the first frames don't fade in from an
	/// unset color.
	/// </summary>
	private void Awake() {
		if(Instance != null && Instance != this) { Destroy(gameObject); return; }
		Instance = this;
		dangerBlock = new MaterialPropertyBlock();
		liveBackground = jumpDashPalette.background;
		liveAccent = jumpDashPalette.accent;
		CurrentAccent = liveAccent;
	}

	/// <summary>
	/// Resolves the camera and danger material, then applies the starting mode's trail and engines
	/// before the first Update.
	/// </summary>
	private void Start() {
		EnsureCamera();
		if(dangerMaterial == null) {
			var shader = Shader.Find("OneBtn/DangerStyle");
			if(shader != null) dangerMaterial = new Material(shader);
		}
		ApplyTrailColors();
		OnLevelChanged();
		if(dangerMaterial == null)
			Debug.LogWarning("VFXManager: OneBtn/DangerStyle shader not found; obstacles won't be styled.");
	}

	/// <summary>
	/// TrackPlayer runs first because it caches playerTr and velocity for the builders and ticks
	/// after it. TickPalette then sets the mode, death flag and accent before anything that reads
	/// them.
	/// </summary>
	private void Update() {
		float dt = Time.deltaTime;
		EnsureCamera();
		TrackPlayer(dt);
		if(!particlesBuilt) BuildParticles();
		TickPalette(dt);
		TickSpawnEffect();
		TickBackground(dt);
		TickTrail(dt);
		TickPlayerSprite(dt);
		TickDanger(dt);
		TickDirectionIndicators(dt);
		TickPostProcess(dt);
		TickCollectibles(dt);
	}

	/// <summary>
	/// Orientation steps at the fixed rate, so orientTurnSpeed is applied over each fixed step's
	/// duration.
	/// </summary>
	private void FixedUpdate() => TickPlayerOrientation(Time.fixedDeltaTime);

	// Camera shake needs the camera's final transform for the frame.
	private void LateUpdate() => TickShake();

	/// <summary>
	/// Undoes the visible side effects: unsubscribes from the player, restores styled renderers'
	/// materials, and destroys the created materials, the ghost and the flight container. Objects
	/// parented under this manager, such as the background, indicators, impact and spawn systems,
	/// go with it.
	/// </summary>
	private void OnDestroy() {
		if(subscribedPlayer != null) {
			subscribedPlayer.PlayerHitInputEvent -= OnPlayerInput;
			subscribedPlayer = null;
		}
		foreach(Entry e in entries.Values) RestoreEntry(e);
		entries.Clear();
		if(dirMaterial != null) Destroy(dirMaterial);
		if(dirWindFallback != null) Destroy(dirWindFallback);
		if(spriteGhost != null) Destroy(spriteGhost.gameObject);
		// Restore the counter scale even if destroyed mid-punch.
		if(collectibleCounter != null && counterBaseCaptured) collectibleCounter.localScale = counterBaseScale;
		if(flightRoot != null) Destroy(flightRoot.gameObject);
		// Cleared only while it still points here, so a destroyed duplicate never clears the live
		// singleton.
		if(Instance == this) Instance = null;
	}

	#endregion
}
