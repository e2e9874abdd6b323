/*
 * Builds a new tier-3 enemy by cloning an existing game enemy prefab, stripping its behaviour and
 * visuals, and adding custom AI, visuals, sounds and a bundled model, then registers it through
 * REPOLib. TryRegister drives the whole path. It finds donor setups in the EnemyDirector's
 * difficulty lists and resolves health. It then loads the bundle's audio into the shared Clips
 * dictionary, calls BuildTemplate, and wraps the result in fresh EnemySetup and EnemyContent
 * objects. BuildTemplate needs Clips filled first, because every MakeSound call reads it. It ends
 * with ConvertMaterials, which moves the model's materials onto the base enemy's shader using
 * generated solid textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using UnityEngine.Events;
using REPOLib.Modules;
using REPOLib.Objects.Sdk;

namespace Dordolec;

internal static class DdFactory
{
    /// <summary>
    /// Setup names are matched exactly against EnemySetup.name. A missing base setup aborts
    /// registration, while a missing donor or rarity setup only falls back to defaults.
    /// </summary>
    private const string BaseSetupName = "Enemy - Hunter";
    private const string DonorSetupName = "Enemy - Valuable Thrower"; // supplies eyes and grab force
    private const string RaritySetupName = "Enemy - Slow Walker";     // copied for rarity
    private const string HealthSetupName = "Enemy - Hunter";
    internal const string PrefabName = "Enemy - Dordolec";

    internal static readonly Dictionary<string, AudioClip> Clips = new();

    internal const float PivotHeight = 0.76f;
    /// <summary>
    /// Local height of the vision transform under the visuals root, used as the enemy's eye point.
    /// </summary>
    internal const float EyeHeight = 2.13f;
    /// <summary>
    /// Used when the config gives no positive health and the health setup's prefab yields no
    /// positive health either.
    /// </summary>
    private const int FallbackHealth = 300;

    /// <summary>
    /// One-shot guard, set before the try block, so a build that throws is not retried on later
    /// calls.
    /// </summary>
    private static bool attempted;
    internal static GameObject Template;
    internal static EnemySetup Setup;

    internal static void TryRegister(EnemyDirector director)
    {
        // These early returns leave attempted false, so a later call can still register once the
        // bundle is loaded and the option is on.
        if (attempted || !DdPlugin.Bundle || !DdPlugin.Enabled.Value) return;
        attempted = true;
        try
        {
            // All three tiers are merged so a setup is found whatever tier it sits in;
            // FirstOrDefault takes the first match by name.
            var all = director.enemiesDifficulty1.Concat(director.enemiesDifficulty2)
                              .Concat(director.enemiesDifficulty3).ToList();
            var baseSetup = all.FirstOrDefault(s => s && s.name == BaseSetupName);
            if (!baseSetup || baseSetup.spawnObjects == null || baseSetup.spawnObjects.Count == 0)
            {
                DdPlugin.Log.LogError("Base enemy '" + BaseSetupName + "' not found; game update may have changed it.");
                return;
            }

            // Only the first spawn object of the base setup is used as the clone source.
            var basePrefab = Resources.Load<GameObject>(baseSetup.spawnObjects[0].ResourcePath);
            if (!basePrefab) { DdPlugin.Log.LogError("Could not load base prefab " + baseSetup.spawnObjects[0].ResourcePath); return; }

            // Without the rarity setup, the base setup's rarity preset is used instead.
            var raritySetup = all.FirstOrDefault(s => s && s.name == RaritySetupName) ?? baseSetup;
            // A configured health of 0 or less means the health setup's value is used. For
            // example, Health = 0 gives HunterHealth(all), which returns the prefab's health or
            // 300.
            int health = DdPlugin.Health.Value > 0 ? DdPlugin.Health.Value : HunterHealth(all);

            // the Rugrat lends its eyes and its grab force
            EnemyVision visionTemplate = null;
            GrabForce grabForce = null;
            var donorSetup = all.FirstOrDefault(s => s && s.name == DonorSetupName);
            // The donor prefab is loaded only when its setup has at least one spawn object.
            // Otherwise visionTemplate and grabForce stay null and BuildTemplate skips both
            // copies.
            GameObject donorPrefab = (donorSetup && donorSetup.spawnObjects != null && donorSetup.spawnObjects.Count > 0) ? Resources.Load<GameObject>(donorSetup.spawnObjects[0].ResourcePath) : null;
            if (donorPrefab)
            {
                visionTemplate = donorPrefab.GetComponentInChildren<EnemyVision>(true);
                var donorRb = donorPrefab.GetComponentInChildren<EnemyRigidbody>(true);
                if (donorRb) grabForce = donorRb.grabForceNeeded;
            }
            else DdPlugin.Log.LogWarning("Rugrat not found; Dordolec's eyes use default settings.");

            // Must run before BuildTemplate, whose MakeSound calls look clips up in Clips.
            LoadAssets();
            Template = BuildTemplate(basePrefab, health, visionTemplate, grabForce);

            var setup = ScriptableObject.CreateInstance<EnemySetup>();
            setup.name = PrefabName;
            setup.rarityPreset = raritySetup.rarityPreset;
            setup.levelsCompletedCondition = false;
            setup.levelsCompletedMin = 0;
            setup.levelsCompletedMax = 10;
            // Left empty; the prefab reaches REPOLib through the EnemyContent below instead.
            setup.spawnObjects = new List<PrefabRef>();

            var content = ScriptableObject.CreateInstance<EnemyContent>();
            content.name = PrefabName;
            // Private fields are written by reflection. If a field name changes, AccessTools.Field
            // returns null, SetValue throws, and the outer catch logs the failure.
            AccessTools.Field(typeof(EnemyContent), "_setup").SetValue(content, setup);
            AccessTools.Field(typeof(EnemyContent), "_spawnObjects").SetValue(content, new List<GameObject> { Template });
            Enemies.RegisterEnemy(content);
            // Assigned only after registration succeeds, so a failure leaves Setup null even
            // though Template may already be set.
            Setup = setup;

            DdPlugin.Log.LogInfo($"Dordolec registered as a tier 3 enemy ({health} HP).");
        }
        catch (Exception e) { DdPlugin.Log.LogError("Failed to build Dordolec: " + e); }
    }

    /// <summary>
    /// Reads EnemyHealth.health from the first spawn prefab of the health setup. An exception, a
    /// missing setup or a non-positive value all end in FallbackHealth.
    /// </summary>
    private static int HunterHealth(List<EnemySetup> all)
    {
        try
        {
            var setup = all.FirstOrDefault(s => s && s.name == HealthSetupName);
            if (setup && setup.spawnObjects != null && setup.spawnObjects.Count > 0)
            {
                var go = Resources.Load<GameObject>(setup.spawnObjects[0].ResourcePath);
                var h = go ? go.GetComponentInChildren<EnemyHealth>(true) : null;
                if (h && h.health > 0) return h.health;
            }
        }
        catch (Exception e) { DdPlugin.Log.LogWarning("Could not read the Hunter's health: " + e.Message); }
        DdPlugin.Log.LogWarning($"Hunter not found; using {FallbackHealth} HP.");
        return FallbackHealth;
    }

    private static void LoadAssets()
    {
        // Clips are keyed by asset name, so a duplicate name overwrites the earlier clip and the
        // last one loaded wins.
        foreach (var clip in DdPlugin.Bundle.LoadAllAssets<AudioClip>()) Clips[clip.name] = clip;
        DdPlugin.Log.LogInfo($"Loaded {Clips.Count} sound clips.");
    }

    /// <summary>
    /// Returns null for an unknown name after logging a warning, so callers must cope with null.
    /// </summary>
    internal static AudioClip Clip(string name)
    {
        Clips.TryGetValue(name, out var c);
        if (!c) DdPlugin.Log.LogWarning("Missing sound clip: " + name);
        return c;
    }

    internal static Sound MakeSound(string clipName, float volume, float pitchRandom = 0.08f)
        => MakeSound(new[] { clipName }, volume, pitchRandom);

    /// <summary>
    /// Callers can receive null, so fields such as ai.spawnSound may stay unset when the bundle
    /// lacks the clip.
    /// </summary>
    internal static Sound MakeSound(string[] clipNames, float volume, float pitchRandom = 0.08f)
    {
        // Unknown names are dropped silently as long as one resolves. For example, {"a","b"} with
        // only "b" loaded yields a one-clip Sound.
        var clips = clipNames.Select(n => Clips.TryGetValue(n, out var c) ? c : null).Where(c => c).ToArray();
        if (clips.Length == 0) { DdPlugin.Log.LogWarning("Missing sound clip(s): " + string.Join(", ", clipNames)); return null; }
        return new Sound
        {
            Sounds = clips,
            Type = AudioManager.AudioType.Default,
            Volume = volume,
            VolumeRandom = 0.1f,
            PitchRandom = pitchRandom,
            SpatialBlend = 1f,
        };
    }

    /// <summary>
    /// Copies only public instance fields of primitive, enum or LayerMask type. Reference fields
    /// such as transforms and events keep the target's own values, so the copy never points the new
    /// vision at donor objects.
    /// </summary>
    private static void CopyPublicFields<T>(T from, T to) where T : Component
    {
        foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (t.IsPrimitive || t.IsEnum || t == typeof(LayerMask)) f.SetValue(to, f.GetValue(from));
        }
    }

    private static GameObject BuildTemplate(GameObject basePrefab, int health, EnemyVision visionTemplate, GrabForce grabForce)
    {
        // The clone is parented under an inactive holder, so its components stay inactive in the
        // hierarchy and do not wake up. The hide flags and DontDestroyOnLoad keep the template
        // alive across scene loads.
        var holder = new GameObject("Dordolec Prefab Holder");
        holder.SetActive(false);
        holder.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(holder);

        var go = UnityEngine.Object.Instantiate(basePrefab, holder.transform);
        go.name = PrefabName;

        // EnemyParent and the child lookups below are assumed present. A null here throws into
        // TryRegister's catch; only alwaysActive is null-checked.
        var parent = go.GetComponent<EnemyParent>();
        parent.enemyName = "Dordolec";
        parent.enemyNameLocalized = null;
        parent.difficulty = EnemyParent.Difficulty.Difficulty3;
        parent.SpawnedTimeMin = 50f;
        parent.SpawnedTimeMax = 80f;

        var physRoot = parent.EnableObject.transform;
        var controller = physRoot.Find("Controller");
        var rbObject = physRoot.Find("Rigidbody");
        var visuals = physRoot.Find("[VISUALS]");
        var alwaysActive = go.transform.Find("Always Active");

        // Prefers a material whose shader has _ColorOverlay and falls back to any non-null
        // material. This must run before the loop below destroys the renderers it reads from.
        var baseMaterial = visuals.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.sharedMaterial)
            .FirstOrDefault(m => m && m.HasProperty("_ColorOverlay")) ??
            visuals.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.sharedMaterial).FirstOrDefault(m => m);

        // --- our own controller component
        var ai = controller.gameObject.AddComponent<DdAI>();
        ai.spawnSound = MakeSound("dd_spawn", 0.55f, 0.02f);
        ai.despawnSound = MakeSound("dd_creak", 0.45f, 0.08f);
        ai.deathSound = MakeSound("dd_fall", 1.0f, 0.02f);
        ai.hitSound = MakeSound("dd_hit", 1.0f, 0.08f);

        // --- strip the Hunter: its brain, and every visual of it
        UnityEngine.Object.DestroyImmediate(controller.GetComponent<EnemyHunter>());
        UnityEngine.Object.DestroyImmediate(visuals.GetComponent<EnemyHunterAnim>());
        UnityEngine.Object.DestroyImmediate(visuals.GetComponent<Animator>());
        UnityEngine.Object.DestroyImmediate(visuals.GetComponent<ParentConstraint>());
        // Runs backwards because DestroyImmediate removes each child at once, which would shift
        // the remaining indices.
        for (int i = visuals.childCount - 1; i >= 0; i--)
            UnityEngine.Object.DestroyImmediate(visuals.GetChild(i).gameObject);

        var investigateRay = rbObject.Find("Investigate Ray");
        if (investigateRay) UnityEngine.Object.DestroyImmediate(investigateRay.gameObject);

        if (alwaysActive)
        {
            UnityEngine.Object.DestroyImmediate(alwaysActive.GetComponent<EnemyHunterAlwaysActive>());
            // Names containing '/' are looked up as nested children. The boot particles are
            // removed while the Death Effect itself is kept for reuse below.
            foreach (var name in new[] { "Shoot Effect", "Hit Effect", "Teleport Effect", "Death Effect/Particle Boot Right", "Death Effect/Particle Boot Left" })
            {
                var t = alwaysActive.Find(name);
                if (t) UnityEngine.Object.DestroyImmediate(t.gameObject);
            }
            var deathEffect = alwaysActive.Find("Death Effect");
            if (deathEffect)
            {
                UnityEngine.Object.DestroyImmediate(deathEffect.GetComponent<PositionConstraint>());
                ai.deathEffect = deathEffect;
                ai.particleSmoke = deathEffect.Find("Particle Smoke")?.GetComponent<ParticleSystem>();
                ai.particleBits = deathEffect.Find("Particle Bits Far")?.GetComponent<ParticleSystem>();
                ai.particleDirectionalBits = deathEffect.Find("Particle Bits Short")?.GetComponent<ParticleSystem>();
            }
        }

        // --- the humming source becomes an ordinary enemy audio source
        var humming = rbObject.Find("Audio Source Humming");
        if (humming)
        {
            // The existing source is kept but emptied and set not to loop or auto-play, then moved
            // under visuals and renamed.
            var source = humming.GetComponent<AudioSource>();
            if (source)
            {
                source.clip = null;
                source.loop = false;
                source.playOnAwake = false;
            }
            humming.SetParent(visuals, false);
            humming.name = "Audio Source";
        }

        // --- grab force taken from the Rugrat
        var enemyRb = rbObject.GetComponent<EnemyRigidbody>();
        // Overwrites the clone's grab force only when both the rigidbody and the donor value
        // exist.
        if (enemyRb && grabForce) enemyRb.grabForceNeeded = grabForce;

        // --- eyes
        var vision = controller.GetComponent<EnemyVision>();
        if (!vision) vision = controller.gameObject.AddComponent<EnemyVision>();
        // The donor's settings are copied first so that the explicit values set further down
        // override the copied ones.
        if (visionTemplate) CopyPublicFields(visionTemplate, vision);
        // Ensures the event is never null, whether the component was newly added or copied.
        if (vision.onVisionTriggered == null) vision.onVisionTriggered = new UnityEvent();

        var visionXform = new GameObject("Vision Transform").transform;
        visionXform.SetParent(visuals, false);
        // For example, the eye sits 2.13 units up and 0.2 forward from the visuals root.
        visionXform.localPosition = new Vector3(0f, EyeHeight, 0.2f);
        vision.VisionTransform = visionXform;

        // --- enemy identity
        var enemy = controller.GetComponent<Enemy>();
        enemy.KillLookAtTransform = visionXform;
        enemy.Type = EnemyType.VeryHeavy;

        // --- health
        controller.GetComponent<EnemyHealth>().health = health;

        // --- movement + sight
        var agent = controller.GetComponent<NavMeshAgent>();
        // Speed comes from config; acceleration and radius are fixed.
        agent.speed = DdPlugin.WalkSpeed.Value;
        agent.acceleration = 8f;
        agent.radius = 0.5f;

        // Overrides the distance copied from the donor with the configured steal range.
        vision.VisionDistance = DdPlugin.StealRange.Value;
        vision.VisionDistanceClose = 3.5f;
        vision.VisionDistanceCloseCrouch = 3f;
        vision.VisionDotCrouch = 0.45f;
        vision.VisionDotCrawl = 0.65f;
        vision.VisionsToTriggerCrouch = 5;
        vision.VisionsToTriggerCrawl = 9;

        // --- model
        var model = UnityEngine.Object.Instantiate(DdPlugin.Bundle.LoadAsset<GameObject>("DdVisual"), visuals);
        model.name = "Dd";
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        // --- mesh root used by the game's hurt handling
        var meshRoot = new GameObject("Mesh").transform;
        meshRoot.SetParent(visuals, false);
        // The game's private meshParent is pointed at a root holding only the flash proxy, so the
        // health code works on that proxy rather than on the model.
        AccessTools.Field(typeof(EnemyHealth), "meshParent").SetValue(controller.GetComponent<EnemyHealth>(), meshRoot);

        // hidden proxy renderer for the game's hurt flash
        var flashProxy = new GameObject("Hurt Flash Proxy");
        // The MeshFilter has no mesh assigned, so the proxy renders nothing visible while still
        // carrying baseMaterial, with shadows off.
        flashProxy.transform.SetParent(meshRoot, false);
        flashProxy.AddComponent<MeshFilter>();
        var proxyRenderer = flashProxy.AddComponent<MeshRenderer>();
        proxyRenderer.sharedMaterial = baseMaterial;
        proxyRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        var visualsComponent = visuals.gameObject.AddComponent<DdVisuals>();
        // Falls back to the rigidbody object when no "Visuals Follow" child exists.
        visualsComponent.followTarget = rbObject.Find("Visuals Follow") ?? rbObject;
        visualsComponent.enemy = enemy;
        visualsComponent.ai = ai;
        visualsComponent.flashProxy = proxyRenderer;
        visualsComponent.tearSound = MakeSound("dd_tear", 0.9f);
        visualsComponent.creakSound = MakeSound("dd_creak", 0.35f, 0.08f);
        ai.visuals = visualsComponent;

        // --- convert the model's materials to the game's enemy shader
        ConvertMaterials(model, baseMaterial);

        // The returned clone still sits under the inactive holder and serves as the registered
        // template.
        return go;
    }

    private static void ConvertMaterials(GameObject model, Material baseMaterial)
    {
        // The model keeps its own materials when no base material, no _ColorOverlay property or no
        // albedo slot is found.
        if (!baseMaterial) { DdPlugin.Log.LogWarning("No base material found; keeping Standard shader."); return; }

        var shader = baseMaterial.shader;
        var texNames = baseMaterial.GetTexturePropertyNames();
        // _AlbedoTexture is preferred over _MainTex when the shader has both.
        string albedoSlot = texNames.Contains("_AlbedoTexture") ? "_AlbedoTexture" : texNames.Contains("_MainTex") ? "_MainTex" : null;
        if (!(baseMaterial.HasProperty("_ColorOverlay") && albedoSlot != null))
        {
            DdPlugin.Log.LogWarning("Base enemy shader '" + shader.name + "' is not compatible; keeping Standard shader.");
            return;
        }

        // One linear black texture is shared by every emission slot.
        var blackTex = SolidTexture(Color.black, true);
        // A cache keyed by source material, so a material shared across renderers becomes a single
        // clone; its size is the logged count.
        var converted = new Dictionary<Material, Material>();

        // Only SkinnedMeshRenderers are converted; any plain MeshRenderer in the model keeps its
        // material.
        foreach (var smr in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            var mats = smr.sharedMaterials;
            for (int i = 0; i < mats.Length; i++)
            {
                var m = mats[i];
                if (!m) continue;

                if (!converted.TryGetValue(m, out var clone))
                {
                    clone = new Material(baseMaterial) { name = m.name };
                    float gloss = m.HasProperty("_Glossiness") ? m.GetFloat("_Glossiness") : 0.2f;
                    float metallic = m.HasProperty("_Metallic") ? m.GetFloat("_Metallic") : 0f;
                    // Unity's glossiness is square-rooted into smoothness. For example, a gloss of
                    // 0.25 gives 0.5, and the default gloss of 0.2 gives about 0.447.
                    float smooth = Mathf.Sqrt(gloss);

                    // fill the base material's texture slots
                    var srcMain = m.HasProperty("_MainTex") ? m.GetTexture("_MainTex") : null;
                    foreach (var t in texNames)
                    {
                        // Slots are matched by substring in the order shown, so a name containing
                        // two keywords takes the first branch. The metallic texture packs metallic
                        // into RGB and gloss into alpha. The albedo falls back to a non-linear
                        // solid of m.color when no _MainTex exists.
                        if (t == albedoSlot) clone.SetTexture(t, srcMain ? srcMain : SolidTexture(m.color, false));
                        else if (t.Contains("Emission")) clone.SetTexture(t, blackTex);
                        else if (t.Contains("Metallic")) clone.SetTexture(t, SolidTexture(new Color(metallic, metallic, metallic, gloss), true));
                        else if (t.Contains("Smoothness")) clone.SetTexture(t, SolidTexture(new Color(smooth, smooth, smooth, smooth), true));
                        else if (t.Contains("Normal")) clone.SetTexture(t, Texture2D.normalTexture);
                        else continue;
                        // Scale and offset are reset only for slots written above; the continue
                        // skips untouched slots.
                        clone.SetTextureScale(t, Vector2.one);
                        clone.SetTextureOffset(t, Vector2.zero);
                    }

                    // Emission colours go black and albedo tints go white, so the texture shows
                    // untinted. _ColorOverlay and all other colours keep the base material's
                    // values.
                    for (int p = 0; p < shader.GetPropertyCount(); p++)
                    {
                        if (shader.GetPropertyType(p) != UnityEngine.Rendering.ShaderPropertyType.Color) continue;
                        var prop = shader.GetPropertyName(p);
                        if (prop == "_ColorOverlay") continue;
                        if (prop.Contains("Emission")) clone.SetColor(prop, Color.black);
                        else if (prop.Contains("Albedo") || prop == "_Color") clone.SetColor(prop, Color.white);
                    }

                    if (clone.HasProperty("_ColorOverlayAmount")) clone.SetFloat("_ColorOverlayAmount", 0f);
                    if (clone.HasProperty("_Smoothness")) clone.SetFloat("_Smoothness", smooth);
                    if (clone.HasProperty("_Metallic")) clone.SetFloat("_Metallic", metallic);
                    // Zero normal strength goes with the flat normal texture assigned above.
                    if (clone.HasProperty("_NormalStrength")) clone.SetFloat("_NormalStrength", 0f);
                    // rim glow off
                    if (clone.HasProperty("_FresnelAmount")) clone.SetFloat("_FresnelAmount", 0f);

                    converted[m] = clone;
                }
                // sharedMaterials returns a copy of the array, so the edited array must be
                // assigned back on the next step for the change to apply.
                mats[i] = clone;
            }
            smr.sharedMaterials = mats;
        }
        DdPlugin.Log.LogInfo($"Converted {converted.Count} materials to the game's enemy shader.");
    }

    private static Texture2D SolidTexture(Color c, bool linear)
    {
        // A 4x4 RGBA32 texture without mipmaps. The linear flag is true for data such as metallic
        // or smoothness and false for albedo colour.
        var t = new Texture2D(4, 4, TextureFormat.RGBA32, false, linear);
        // Names come from RGB only, so two textures differing only in alpha share a name.
        t.name = "Dd_" + ColorUtility.ToHtmlStringRGB(c);
        t.wrapMode = TextureWrapMode.Repeat;
        t.SetPixels(Enumerable.Repeat(c, 16).ToArray());
        // Uploads the pixels and marks the texture non-readable, releasing its CPU-side copy.
        t.Apply(false, true);
        return t;
    }
}
