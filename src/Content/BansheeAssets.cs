/*
 * Builds the banshee's effects, projectiles, sounds and tracking indicator once at load and stores
 * them in static fields for other code to read. Most assets are clones of base-game prefabs and
 * materials fetched synchronously through Addressables, then recolored with the two static banshee
 * colors. Init must run first, because it loads the asset bundle that the later steps and the
 * public CreateMaterial overloads read textures and models from. RecolorEffectColor is the shared
 * rule that maps any source color onto the banshee hue, used for both the thruster charge
 * particles and the wisp flame ramp. Finished effects and projectiles are handed to the
 * Modules.Content registration helpers.
 */
using System.Reflection;
using EntityStates;
using RoR2.Projectile;
using Rewired.ComponentControls.Effects;
using System;
using RoR2;
using RoR2.Orbs;
using BansheeMod.BansheeCharacter;
using BansheeMod.Modules;
using RoR2.Skills;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;

namespace BansheeMod.BansheeCharacter.Content
{
    /// <summary>
    /// Static holder for the banshee's assets; every field is filled by Init or its helpers and
    /// stays null until Init has run.
    /// </summary>
    public static class BansheeAssets
    {
        //It is encouraged to load your assetbundle using this helper method.
        internal static AssetBundle mainAssetBundle;

        /// <summary>
        /// Filled lazily by the four-argument CreateMaterial the first time it runs, then reused as
        /// the template for every material it builds.
        /// </summary>
        internal static Material commandoMat;
        /// <summary>
        /// Static field initializer, so this load runs when the class is first touched, before
        /// Init.
        /// </summary>
        internal static Shader  hgStandardShader = Resources.Load<Shader>("Shaders/Deferred/HGStandard");

        // networked hit sounds
        internal static NetworkSoundEventDef swordImpactSoundEvent;

        /// <summary>
        /// Three divebomb impact sizes: a recolored leap explosion plus two clones of larger void
        /// explosions, each registered as its own effect.
        /// </summary>
        internal static GameObject divebombEffect;
        internal static GameObject divebombEffectMed;
        internal static GameObject divebombEffectLarge;

        /// <summary>
        /// Not a standalone prefab: it is the JetsOn child object inside a cloned mage body,
        /// recolored in place.
        /// </summary>
        internal static GameObject jetEffect;
        internal static GameObject umbrellaSwingEffect;
        internal static GameObject bansheeHitEffect;

        internal static GameObject thrusterEffect;
        internal static GameObject smallThrusterEffect;

        // thruster charge effect
        internal static GameObject thrusterChargeEffect;

        // wisp orb effect recolored to the banshee's color
        internal static GameObject wispOrbEffect;

        // projectiles
        internal static GameObject gravityBomb;
        /// <summary>
        /// Scepter variant of the gravity bomb, with a longer fuse, a larger blast and double child
        /// damage.
        /// </summary>
        internal static GameObject gravityBombScepter;

        // materials
        internal static Material specialMaterial;
        /// <summary>
        /// Tracking indicator cloned from the huntress indicator and given a recolored crosshair
        /// sprite in CreateUI.
        /// </summary>
        internal static GameObject bansheeIndicator;

        /// <summary>
        /// Channels are written as 8-bit values over 255 to get Unity's 0 to 1 range; for example
        /// 186/255 is about 0.729.
        /// </summary>
        internal static Color bansheeColor = new Color(186f / 255f, 143f / 255f, 201f / 255f);
        internal static Color bansheeSecondaryColor = new Color(98f / 255f, 74f / 255f, 121f / 255f);

        /// <summary>
        /// Order matters: the bundle must be loaded before any Create step, since effects,
        /// projectiles and materials read textures and models from it.
        /// </summary>
        public static void Init()
        {
            mainAssetBundle = CharacterAssets.LoadAssetBundle(BansheeSurvivor.assetBundleName);
            CreateMaterials();
            CreateModels();

            CreateEffects();
            CreateProjectiles();
            CreateSounds();
            CreateUI();
        }

        /// <summary>
        /// Destroys every descendant of startingTrans depth-first while leaving startingTrans
        /// itself in place.
        /// </summary>
        private static void CleanChildren(Transform startingTrans)
        {
            // Walks from the last child to the first because DestroyImmediate removes a child at
            // once and shifts the indexes after it; with children A, B, C it destroys C, then B,
            // then A.
            for (int i = startingTrans.childCount - 1; i >= 0; i--)
            {
                // Descendants are cleared recursively before their parent is destroyed.
                if (startingTrans.GetChild(i).childCount > 0)
                {
                    CleanChildren(startingTrans.GetChild(i));
                }
                GameObject.DestroyImmediate(startingTrans.GetChild(i).gameObject);
            }
        }

        private static void CreateMaterials()
        {
            //special material
            specialMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/Imp/matImpBossDissolve.mat").WaitForCompletion();
        }

        private static void CreateModels()
        {

        }

        /// <summary>
        /// Each block clones a base prefab, swaps or tints materials on named child objects, then
        /// registers it; Find calls rely on the exact child names of the base prefabs.
        /// </summary>
        private static void CreateEffects()
        {
            // One ramp texture from the bundle is reused for the thruster particles and the mage
            // jet flames below.
            Texture bansheeThrusterRamp = mainAssetBundle.LoadAsset<Texture>("texBansheeThrusterRamp");
            // change colors
            //divebomb impact effect
            divebombEffect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Croco/CrocoLeapExplosion.prefab").WaitForCompletion(), "BansheeDivebombExplosion", true);

            // The clone is made with the networked flag, and a NetworkIdentity is added only if
            // the source prefab lacks one, so there is never a second copy.
            if (!divebombEffect.GetComponent<NetworkIdentity>()) divebombEffect.AddComponent<NetworkIdentity>();

            // applyScale lets the spawner's EffectData scale resize the explosion; soundName plays
            // the banshee impact sound when the effect spawns.
            EffectComponent divebombEC = divebombEffect.GetComponent<EffectComponent>();
            divebombEC.applyScale = true;
            divebombEC.soundName = "Play_banshee_secondary_impact";

            //change color
            ParticleSystem.MainModule main = divebombEffect.transform.Find("Omni, Directional").GetComponent<ParticleSystem>().main;
            // MainModule is a struct that writes straight through to its ParticleSystem, so
            // setting a field on the local copy changes the prefab.
            main.startColor = bansheeColor;

            //delete the funny drainus
            GameObject.DestroyImmediate(divebombEffect.transform.Find("Billboard, Dots").gameObject);

            //remake mainboard
            ParticleSystemRenderer directionalRenderer = divebombEffect.transform.Find("Billboard, Directional").GetComponent<ParticleSystemRenderer>();
            // Each renderer block below sets the same tint, nullifier remap ramp and secondary
            // emission color on its material.
            directionalRenderer.materials[0] = UnityEngine.Object.Instantiate<Material>(directionalRenderer.materials[0]);
            directionalRenderer.material.SetColor("_TintColor", bansheeColor);
            directionalRenderer.material.SetTexture("_RemapTex", Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/ColorRamps/texRampNullifier.png").WaitForCompletion());
            directionalRenderer.material.SetColor("_EmissionColor", bansheeSecondaryColor);

            //billboard big splash
            ParticleSystemRenderer bigSplashRenderer = divebombEffect.transform.Find("Billboard, Big Splash").GetComponent<ParticleSystemRenderer>();
            bigSplashRenderer.materials[0] = UnityEngine.Object.Instantiate<Material>(bigSplashRenderer.materials[0]);
            bigSplashRenderer.material.SetColor("_TintColor", bansheeColor);
            bigSplashRenderer.material.SetTexture("_RemapTex", Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/ColorRamps/texRampNullifier.png").WaitForCompletion());
            bigSplashRenderer.material.SetColor("_EmissionColor", bansheeSecondaryColor);

            //billboard splash
            ParticleSystemRenderer splashRenderer = divebombEffect.transform.Find("Billboard, Splash").GetComponent<ParticleSystemRenderer>();
            splashRenderer.materials[0] = UnityEngine.Object.Instantiate<Material>(splashRenderer.materials[0]);
            splashRenderer.material.SetColor("_TintColor", bansheeColor);
            splashRenderer.material.SetTexture("_RemapTex", Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/ColorRamps/texRampNullifier.png").WaitForCompletion());
            splashRenderer.material.SetColor("_EmissionColor", bansheeSecondaryColor);

            //area indicator
            ParticleSystem.MainModule areaIndicatorMain = divebombEffect.transform.Find("AreaIndicator").GetComponent<ParticleSystem>().main;
            // Start color is set to white so the hue comes from the banshee tint on the material
            // instead of the particle color.
            areaIndicatorMain.startColor = Color.white;

            ParticleSystemRenderer areaIndicatorRenderer = divebombEffect.transform.Find("AreaIndicator").GetComponent<ParticleSystemRenderer>();
            areaIndicatorRenderer.material = UnityEngine.Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matCryoCanisterSphere.mat").WaitForCompletion());
            areaIndicatorRenderer.material.SetColor("_TintColor", bansheeColor);

            //inner ring
            ParticleSystem.MainModule innerRingMain = divebombEffect.transform.Find("Ring").GetComponent<ParticleSystem>().main;
            innerRingMain.startColor = Color.white;

            ParticleSystemRenderer innerRingRenderer = divebombEffect.transform.Find("Ring").GetComponent<ParticleSystemRenderer>();
            innerRingRenderer.material = UnityEngine.Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>("RoR2/Base/Nullifier/matNullifierStarTrail.mat").WaitForCompletion());
            // HDR tint: the blue channel is above 1 and, together with the _Boost value, makes the
            // ring glow beyond plain white.
            innerRingRenderer.material.SetColor("_TintColor", new Color(0.026107516f, 0, 2.0973039f, 1));
            innerRingRenderer.material.SetFloat("_Boost", 5.1f);

            //light?
            Light light = divebombEffect.transform.Find("Point light").GetComponent<Light>();
            light.color = bansheeColor;

            // The finished prefab is registered as an effect definition so it can be spawned
            // through the effect system.
            Modules.Content.CreateAndAddEffectDef(divebombEffect);

            //void meg antimatter
            divebombEffectMed = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/VoidMegacrabAntimatterExplosion.prefab").WaitForCompletion(), "BansheeDivebombExplosionMed", false);
            // Medium and large variants are cloned without the networked flag and get applyScale;
            // only the medium one carries the impact sound.
            EffectComponent medEC = divebombEffectMed.GetComponent<EffectComponent>();
            medEC.applyScale = true;
            medEC.soundName = "Play_banshee_secondary_impact";
            //set the big up
            divebombEffectMed.transform.localScale *= 2;

            Modules.Content.CreateAndAddEffectDef(divebombEffectMed);

            // The large variant keeps the source prefab's own visuals and sound and only gains
            // applyScale.
            divebombEffectLarge = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidMegaCrab/VoidMegaCrabDeathExplosion.prefab").WaitForCompletion(), "BansheeDivebombExplosionLarge", false);
            EffectComponent largeEC = divebombEffectLarge.GetComponent<EffectComponent>();
            largeEC.applyScale = true;

            Modules.Content.CreateAndAddEffectDef(divebombEffectLarge);


            //umbrella swing effect
            umbrellaSwingEffect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercSwordSlash.prefab").WaitForCompletion(), "BansheeSwing", false);
            // Child 0 is the slash particle system; it is enlarged by half and tinted with the
            // darker banshee color.
            umbrellaSwingEffect.transform.GetChild(0).localScale *= 1.5f;
            umbrellaSwingEffect.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().material.SetColor("_TintColor", bansheeSecondaryColor);

            //double swing duration
            ParticleSystem.MainModule swingEffectMain = umbrellaSwingEffect.transform.GetChild(0).GetComponent<ParticleSystem>().main;
            // Multiplying the lifetime multiplier by 2 doubles how long each slash particle lives,
            // whatever its original value.
            swingEffectMain.startLifetimeMultiplier *= 2;


            // thruster
            thrusterEffect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Huntress/HuntressBlinkEffect.prefab").WaitForCompletion(), "ThrusterEffect");
            // Unlike the divebomb clone, this one adds NetworkIdentity without checking for an
            // existing one.
            thrusterEffect.AddComponent<NetworkIdentity>();
            //gatherey
            thrusterEffect.transform.GetChild(0).GetChild(4).gameObject.GetComponent<ParticleSystemRenderer>().material = UnityEngine.Object.Instantiate<Material>(thrusterEffect.transform.GetChild(0).GetChild(4).gameObject.GetComponent<ParticleSystemRenderer>().material);
            // Children are reached by position (child 0, then its children 4 and 5), so this
            // depends on the huntress blink prefab's child order.
            thrusterEffect.transform.GetChild(0).GetChild(4).gameObject.GetComponent<ParticleSystemRenderer>().material.SetTexture("_RemapTex", bansheeThrusterRamp);
            // trail
            thrusterEffect.transform.GetChild(0).GetChild(5).gameObject.GetComponent<ParticleSystemRenderer>().material.SetTexture("_RemapTex", bansheeThrusterRamp);

            // Registered as an effect after both particle layers have the banshee ramp.
            Modules.Content.CreateAndAddEffectDef(thrusterEffect);

            //thruster hit
            Material mercSwipeMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/Merc/matMercSwipe1.mat").WaitForCompletion());
            // This instanced swipe material, with a bundle remap texture and white tint, becomes
            // the Dash beam of the small thruster effect.
            mercSwipeMat.SetTexture("_RemapTex", mainAssetBundle.LoadAsset<Texture>("texBansheeSwipe1"));
            mercSwipeMat.SetColor("_TintColor", Color.white);

            // Small thruster effect cloned from the imp blink; each named particle below gets a
            // fresh material instance so the base-game asset stays unchanged.
            smallThrusterEffect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Imp/ImpBlinkEffect.prefab").WaitForCompletion(), "BlinkSmall2");
            smallThrusterEffect.AddComponent<NetworkIdentity>();

            // straggler
            smallThrusterEffect.transform.Find("Particles").Find("NoiseTrails").gameObject.GetComponent<ParticleSystemRenderer>().material = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/LunarGolem/matLunarGolemBlastDustLG.mat").WaitForCompletion());
            // Assigning renderer.material again returns the instance just set, so the tint and
            // remap apply to the new copy.
            smallThrusterEffect.transform.Find("Particles").Find("NoiseTrails").gameObject.GetComponent<ParticleSystemRenderer>().material.SetColor("_TintColor", Color.white);
            smallThrusterEffect.transform.Find("Particles").Find("NoiseTrails").gameObject.GetComponent<ParticleSystemRenderer>().material.SetTexture("_RemapTex", mainAssetBundle.LoadAsset<Texture>("texBansheeThrusterPuffRamp"));

            // flash
            smallThrusterEffect.transform.Find("Particles").Find("Flash, White").gameObject.GetComponent<ParticleSystemRenderer>().material = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/bazaar/matSeerPortalEffectEdge.mat").WaitForCompletion());
            // Flash layer uses an instanced portal-edge material with a lightning remap texture
            // from the bundle.
            smallThrusterEffect.transform.Find("Particles").Find("Flash, White").gameObject.GetComponent<ParticleSystemRenderer>().material.SetColor("_TintColor", Color.white);
            smallThrusterEffect.transform.Find("Particles").Find("Flash, White").gameObject.GetComponent<ParticleSystemRenderer>().material.SetTexture("_RemapTex", mainAssetBundle.LoadAsset<Texture>("texBansheeLightning2"));

            // light
            smallThrusterEffect.transform.Find("Particles").Find("Point light").gameObject.GetComponent<Light>().color = bansheeColor;

            //beam
            smallThrusterEffect.transform.Find("Particles").Find("Dash").gameObject.GetComponent<ParticleSystemRenderer>().material = mercSwipeMat;

            // Registered after the beam material has been swapped in.
            Modules.Content.CreateAndAddEffectDef(smallThrusterEffect);

            // impact effect
            bansheeHitEffect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab").WaitForCompletion(), "BansheeHitImpact", false);
            // Hit spark colors: the random-color systems get a purple range or a dark purple, the
            // flash and dash get the main banshee color.
            bansheeHitEffect.AddComponent<NetworkIdentity>();
            // Dark purple shared by the impact slash and the second hit spark.
            Color darkPurple = new Color(0.1864198f, 11f / 255f, 125f / 255f, 1);

            ParticleSystem.MainModule hitMain = bansheeHitEffect.transform.Find("Scaled Hitspark 3, Radial (Random Color)").GetComponent<ParticleSystem>().main;
            // A two-color MinMaxGradient makes each spawned particle pick a random color between
            // these two purples.
            hitMain.startColor = new ParticleSystem.MinMaxGradient(new Color(0.5016935f, 0, 185f / 255f, 1), new Color(0.5989995f, 98f / 255f, 245f / 255f, 1));
            // hitMain is reused: assigning a new MainModule points it at the next particle system,
            // and each write goes to that system.
            hitMain = bansheeHitEffect.transform.Find("Flash, Hard").GetComponent<ParticleSystem>().main;
            hitMain.startColor = bansheeColor;
            hitMain = bansheeHitEffect.transform.Find("Dash, Bright").GetComponent<ParticleSystem>().main;
            hitMain.startColor = bansheeColor;
            hitMain = bansheeHitEffect.transform.Find("Impact Slash").GetComponent<ParticleSystem>().main;
            hitMain.startColor = darkPurple;
            hitMain = bansheeHitEffect.transform.Find("Scaled Hitspark 2 (Random Color)").GetComponent<ParticleSystem>().main;
            hitMain.startColor = darkPurple;
            Modules.Content.CreateAndAddEffectDef(bansheeHitEffect);

            // jet effect


            GameObject jetPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Mage/MageBody.prefab").WaitForCompletion(), "BansheeThrusterEffect", false);

            // Walks the mage body hierarchy by name down to the chest's JetsOn object; any renamed
            // link makes Find return null.
            Transform jetOld = jetPrefab.transform.Find("ModelBase").Find("mdlMage").Find("MageArmature").Find("ROOT").Find("base").Find("stomach").Find("chest").Find("JetsOn");
            // The jet object stays a child of the cloned mage body, so jetEffect is a reference
            // into that clone.
            jetEffect = jetOld.gameObject;

            // Zeroed local position and rotation so the jets sit exactly on whatever transform
            // they are later parented to.
            jetEffect.transform.localPosition = Vector3.zero;
            jetEffect.transform.localRotation = Quaternion.identity;


            // One instanced flame material with the banshee ramp is shared by both front jets and,
            // through cloning, by the back jets.
            Material thrusters = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/mageMageFireStarburst.mat").WaitForCompletion());
            thrusters.SetTexture("_RemapTex", bansheeThrusterRamp);


            // The left and right jets must get the new material before the back jets are cloned
            // from them, so the copies inherit it.
            Transform jetLeft = jetEffect.transform.Find("JetsL");
            jetLeft.GetComponent<MeshRenderer>().material = thrusters;

            Transform jetRight = jetEffect.transform.Find("JetsR");
            jetRight.GetComponent<MeshRenderer>().material = thrusters;

            // make back ones

            GameObject jetBackLeft = PrefabAPI.InstantiateClone(jetLeft.gameObject, "JetsBackL");
            // Back jets become siblings of the front jets under JetsOn, keeping the clone's local
            // transform.
            jetBackLeft.transform.SetParent(jetEffect.transform);

            GameObject jetBackRight = PrefabAPI.InstantiateClone(jetRight.gameObject, "JetsBackR");
            jetBackRight.transform.SetParent(jetEffect.transform);

            // point light

            jetEffect.transform.Find("Point Light").GetComponent<Light>().color = bansheeColor;

            // Charge and wisp effects are built last and read only the static colors, not anything
            // built above.
            CreateThrusterChargeEffect();
            CreateWispOrbEffect();
        }

        /// <summary>
        /// Clones the wisp orb effect, strips one borrowed sound and recolors its flames through a
        /// generated ramp texture.
        /// </summary>
        private static void CreateWispOrbEffect()
        {
            // Cloned without the networked flag and registered as an effect at the end.
            wispOrbEffect = PrefabAPI.InstantiateClone(
                Addressables.LoadAssetAsync<GameObject>("RoR2/Base/SprintWisp/WispOrbEffect.prefab").WaitForCompletion(),
                "BansheeWispOrbEffect",
                false
            );

            // GetComponents returns a new array, so destroying components while looping over it is
            // allowed.
            foreach (AkEvent akEvent in wispOrbEffect.GetComponents<AkEvent>())
            {
                // Only AkEvent components playing this one Wwise event are removed; any other
                // sound events on the prefab stay.
                if (akEvent.data.WwiseObjectReference.ObjectName == "Play_gravekeeper_attack1_fire")
                {
                    GameObject.DestroyImmediate(akEvent);
                }
            }

            // With a Null graphics device there is no GPU to blit and read back, so the flames
            // keep their original material.
            if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                // The flame material is instanced from sharedMaterial and assigned back, leaving
                // the base-game material untouched.
                ParticleSystemRenderer flamesRenderer = wispOrbEffect.transform.Find("Flames").GetComponent<ParticleSystemRenderer>();
                Material flames = UnityEngine.Object.Instantiate<Material>(flamesRenderer.sharedMaterial);
                // The ramp is rebuilt from the material's current remap texture, so the banshee
                // ramp keeps the source's brightness layout.
                flames.SetTexture("_RemapTex", CreateWispFlameRamp(flames.GetTexture("_RemapTex")));
                flamesRenderer.sharedMaterial = flames;
            }

            Modules.Content.CreateAndAddEffectDef(wispOrbEffect);
        }

        /// <summary>
        /// Copies a texture through the GPU into a readable Texture2D, recolors every pixel and
        /// returns the new texture.
        /// </summary>
        private static Texture2D CreateWispFlameRamp(Texture source)
        {
            // Blitting into a temporary render texture and reading it back works even when the
            // source texture is not CPU-readable.
            RenderTexture temp = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            // The active render texture and sRGB write flag are global state, saved here and
            // restored in finally.
            RenderTexture previous = RenderTexture.active;
            bool previousSRGBWrite = GL.sRGBWrite;
            Texture2D copy = null;
            bool success = false;

            try
            {
                // Sets sRGB writing for the blit into the sRGB temporary to match the project's
                // color space.
                GL.sRGBWrite = QualitySettings.activeColorSpace == ColorSpace.Linear;
                Graphics.Blit(source, temp);

                // ReadPixels reads from the active render texture, so temp must be active before
                // the read.
                RenderTexture.active = temp;
                copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false)
                {
                    name = "texBansheeWispFlameRamp",
                    filterMode = source.filterMode,
                    wrapMode = source.wrapMode
                };

                // Copies the whole render texture into the copy starting at its origin.
                copy.ReadPixels(new Rect(0f, 0f, source.width, source.height), 0, 0);
                Color[] colors = copy.GetPixels();
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = RecolorEffectColor(colors[i]);
                }
                copy.SetPixels(colors);
                // Uploads without mipmaps and marks the texture no longer readable, which frees
                // its CPU copy.
                copy.Apply(false, true);

                success = true;
                return copy;
            }
            finally
            {
                // Runs on success and failure alike, restoring global render state and releasing
                // the temporary.
                RenderTexture.active = previous;
                GL.sRGBWrite = previousSRGBWrite;
                RenderTexture.ReleaseTemporary(temp);
                // The copy is destroyed only if an exception stopped it before being returned.
                if (!success && copy)
                {
                    GameObject.DestroyImmediate(copy);
                }
            }
        }

        /// <summary>
        /// Clones the false son laser charge and recolors every particle, material and light in it,
        /// including inactive children.
        /// </summary>
        private static void CreateThrusterChargeEffect()
        {
            // Not registered as an effect here; only the static field holds it.
            thrusterChargeEffect = PrefabAPI.InstantiateClone(
                Addressables.LoadAssetAsync<GameObject>("RoR2/DLC2/FalseSon/FalseSonLaserCharge.prefab").WaitForCompletion(),
                "BansheeThrusterCharge",
                false
            );

            foreach (ParticleSystem particleSystem in thrusterChargeEffect.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particleSystem.main;
                // Both constant colors and both gradients are recolored, since the start color may
                // use any of those modes.
                ParticleSystem.MinMaxGradient startColor = main.startColor;
                startColor.colorMin = RecolorEffectColor(startColor.colorMin);
                startColor.colorMax = RecolorEffectColor(startColor.colorMax);
                startColor.gradientMin = RecolorChargeGradient(startColor.gradientMin);
                startColor.gradientMax = RecolorChargeGradient(startColor.gradientMax);
                main.startColor = startColor;
                // Local simulation space makes particles follow the effect's transform instead of
                // staying where they were emitted.
                main.simulationSpace = ParticleSystemSimulationSpace.Local;
            }

            // Only these two color properties are changed, and only on materials that have them.
            string[] emissionProperties = new string[] { "_Color", "_TintColor" };
            foreach (ParticleSystemRenderer renderer in thrusterChargeEffect.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                // sharedMaterials returns a copy of the array, so edited entries only apply once
                // the array is assigned back.
                Material[] materials = renderer.sharedMaterials;
                for (int materialIndex = 0; materialIndex < materials.Length; materialIndex++)
                {
                    if (!materials[materialIndex])
                    {
                        continue;
                    }

                    // Each non-null material is instanced, so the base-game material used
                    // elsewhere keeps its colors.
                    Material material = UnityEngine.Object.Instantiate(materials[materialIndex]);
                    foreach (string property in emissionProperties)
                    {
                        if (!material.HasProperty(property))
                        {
                            continue;
                        }

                        Color current = material.GetColor(property);
                        // Replaces the color with gray at its brightest channel, keeping alpha:
                        // (0.2, 0.9, 0.4, 1) becomes (0.9, 0.9, 0.9, 1), so the material adds
                        // brightness but no hue.
                        float intensity = current.maxColorComponent;
                        material.SetColor(property, new Color(intensity, intensity, intensity, current.a));
                    }
                    materials[materialIndex] = material;
                }
                renderer.sharedMaterials = materials;
            }

            // Every light under the charge effect takes the main banshee color.
            foreach (Light light in thrusterChargeEffect.GetComponentsInChildren<Light>(true))
            {
                light.color = bansheeColor;
            }
        }

        /// <summary>
        /// Maps any color onto the banshee hue at that color's brightest channel, keeping its
        /// alpha.
        /// </summary>
        private static Color RecolorEffectColor(Color color)
        {
            // Color times float also scales alpha, so alpha is reset below; for (0.2, 0.5, 0.1,
            // 0.8) the max is 0.5, giving about (0.365, 0.280, 0.394) with alpha 0.8.
            Color recolored = bansheeColor * color.maxColorComponent;
            recolored.a = color.a;
            return recolored;
        }

        /// <summary>
        /// Returns a new gradient with every color key recolored and the source's alpha keys and
        /// blend mode kept.
        /// </summary>
        private static Gradient RecolorChargeGradient(Gradient source)
        {
            // A gradient slot can be null when the start color uses constant colors; null passes
            // through unchanged.
            if (source == null)
            {
                return null;
            }

            // colorKeys returns a copy, so the edited array only takes effect once passed to
            // SetKeys on a new gradient.
            GradientColorKey[] colorKeys = source.colorKeys;
            for (int i = 0; i < colorKeys.Length; i++)
            {
                colorKeys[i].color = RecolorEffectColor(colorKeys[i].color);
            }

            Gradient gradient = new Gradient { mode = source.mode };
            gradient.SetKeys(colorKeys, source.alphaKeys);
            return gradient;
        }

        /// <summary>
        /// Builds two grenade projectiles that deal no damage on impact and instead each spawn one
        /// void black hole child that does the damage.
        /// </summary>
        private static void CreateProjectiles()
        {
            //gravity bomb
            GameObject gravityBombMain = PrefabAPI.InstantiateClone(
                Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/ElementalRingVoid/ElementalRingVoidBlackHole.prefab").WaitForCompletion(),
                "BansheeVoidBand",
                true
            );
            // The black hole child detonates after its fuse of 2 seconds, with its blast radius
            // taken from config.
            gravityBombMain.GetComponent<ProjectileFuse>().fuse = 2;

            gravityBombMain.GetComponent<ProjectileExplosion>().blastRadius = BansheeConfig.gravityBombRadius.Value;

            // The bundle model is cloned, spun slowly around its own X axis and scaled 4x to serve
            // as the grenade's visible ghost.
            GameObject gravityBombModel = PrefabAPI.InstantiateClone(
                mainAssetBundle.LoadAsset<GameObject>("GrenadeProjectile"),
                "BansheeGrenadeProjectile"
            );

            RotateAroundAxis rotateAroundAxis = gravityBombModel.AddComponent<RotateAroundAxis>();
            rotateAroundAxis.speed = RotateAroundAxis.Speed.Slow;
            // With speed set to Slow, the 45 slow rotation speed is the one used.
            rotateAroundAxis.slowRotationSpeed = 45;
            rotateAroundAxis.fastRotationSpeed = 20;
            rotateAroundAxis.rotateAroundAxis = RotateAroundAxis.RotationAxis.X;
            rotateAroundAxis.relativeTo = Space.Self;
            rotateAroundAxis.reverse = false;

            gravityBombModel.transform.localScale *= 4f;

            // The grenade itself is a networked clone of the commando grenade, given a
            // NetworkIdentity only if it lacks one.
            gravityBomb = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoGrenadeProjectile.prefab").WaitForCompletion(), "BansheeGravityBomb", true);
            if (!gravityBomb.GetComponent<NetworkIdentity>()) gravityBomb.AddComponent<NetworkIdentity>();

            ProjectileDamage gravityBombDamage = gravityBomb.GetComponent<ProjectileDamage>();
            // Tags the grenade's damage as coming from the special skill slot.
            gravityBombDamage.damageType.damageSource = DamageSource.Special;

            ProjectileController gravityBombController = gravityBomb.GetComponent<ProjectileController>();
            // The ghost is an empty object turned into a prefab, holding the spinning model and a
            // void trail as children.
            GameObject fakeGhost = PrefabAPI.InstantiateClone(new GameObject(), "BansheeGrenadeGhost");
            ProjectileGhostController ghostController = fakeGhost.AddComponent<ProjectileGhostController>();
            // The ghost keeps its own scale instead of copying the projectile's.
            ghostController.inheritScaleFromProjectile = false;
            VFXAttributes vfxAttributes = fakeGhost.AddComponent<VFXAttributes>();
            // VFX settings that mark the ghost as always shown, low intensity, and allowed to be
            // pooled and culled.
            vfxAttributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfxAttributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;
            vfxAttributes.DoNotPool = false;
            vfxAttributes.DoNotCullPool = false;

            gravityBombModel.transform.SetParent(fakeGhost.transform);

            GameObject gravityBombGhostTrail = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/EliteVoid/VoidInfestorVFX.prefab").WaitForCompletion(), "BansheeGrenadeTrail", false);
            gravityBombGhostTrail.transform.SetParent(fakeGhost.transform);

            // The projectile controller spawns this ghost for visuals; the scepter grenade reuses
            // the same ghost.
            gravityBombController.ghostPrefab = fakeGhost;

            // The impact explosion is zeroed (no radius, damage, proc, force or lingering
            // lifetime), so impact only fires the child.
            ProjectileImpactExplosion impactExplosion = gravityBomb.GetComponent<ProjectileImpactExplosion>();
            impactExplosion.falloffModel = BlastAttack.FalloffModel.None;
            impactExplosion.blastRadius = 0f;
            impactExplosion.blastDamageCoefficient = 0f;
            impactExplosion.blastProcCoefficient = 0f;
            impactExplosion.bonusBlastForce = Vector3.zero;
            impactExplosion.lifetimeAfterImpact = 0f;
            // On impact exactly one black hole child is fired, inheriting the grenade's damage
            // type, so the child keeps the special-slot source.
            impactExplosion.childrenProjectilePrefab = gravityBombMain;
            impactExplosion.fireChildren = true;
            impactExplosion.childrenCount = 1;
            // Child damage coefficient 1 here and 2 for the scepter, so the scepter black hole
            // deals double damage.
            impactExplosion.childrenDamageCoefficient = 1f;
            impactExplosion.childrenInheritDamageType = true;

            // Both the child and the grenade are registered as projectiles.
            Modules.Content.AddProjectilePrefab(gravityBombMain);
            Modules.Content.AddProjectilePrefab(gravityBomb);

            //scepter version
            GameObject gravityBombMainScepter = PrefabAPI.InstantiateClone(
                Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/ElementalRingVoid/ElementalRingVoidBlackHole.prefab").WaitForCompletion(),
                "BansheeVoidBandScepter",
                true
            );
            // The scepter black hole lasts 5 seconds before detonating instead of 2.
            gravityBombMainScepter.GetComponent<ProjectileFuse>().fuse = 5;

            // Radius is 1.5 times the config value: a config radius of 10 gives 15.
            gravityBombMainScepter.GetComponent<ProjectileExplosion>().blastRadius = BansheeConfig.gravityBombRadius.Value + BansheeConfig.gravityBombRadius.Value / 2;

            // Same setup as the normal grenade, pointing its child at the scepter black hole.
            gravityBombScepter = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoGrenadeProjectile.prefab").WaitForCompletion(), "BansheegravityBombScepter", true);
            if (!gravityBombScepter.GetComponent<NetworkIdentity>()) gravityBombScepter.AddComponent<NetworkIdentity>();

            gravityBombDamage = gravityBombScepter.GetComponent<ProjectileDamage>();
            gravityBombDamage.damageType.damageSource = DamageSource.Special;

            gravityBombController = gravityBombScepter.GetComponent<ProjectileController>();
            gravityBombController.ghostPrefab = fakeGhost;

            impactExplosion = gravityBombScepter.GetComponent<ProjectileImpactExplosion>();
            impactExplosion.falloffModel = BlastAttack.FalloffModel.None;
            impactExplosion.blastRadius = 0f;
            impactExplosion.blastDamageCoefficient = 0f;
            impactExplosion.blastProcCoefficient = 0f;
            impactExplosion.bonusBlastForce = Vector3.zero;
            impactExplosion.lifetimeAfterImpact = 0f;
            impactExplosion.childrenProjectilePrefab = gravityBombMainScepter;
            impactExplosion.fireChildren = true;
            impactExplosion.childrenCount = 1;
            impactExplosion.childrenDamageCoefficient = 2f;
            impactExplosion.childrenInheritDamageType = true;

            Modules.Content.AddProjectilePrefab(gravityBombMainScepter);
            Modules.Content.AddProjectilePrefab(gravityBombScepter);
        }

        /// <summary>
        /// The sound bank is loaded before the network sound event is created.
        /// </summary>
        private static void CreateSounds()
        {

            LoadSoundbank();

            // sword sound
            swordImpactSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef("Play_merc_sword_impact");
        }

        /// <summary>
        /// Reads the embedded Wwise bank into memory and hands the bytes to R2API's sound bank
        /// list.
        /// </summary>
        internal static void LoadSoundbank()
        {
            // The resource name must match the embedded name including its namespace prefix, or no
            // stream is returned.
            using (System.IO.Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BansheeMod.banshee_bank.bnk"))
            {
                // The buffer is sized to the whole stream so the bank is read in one call.
                byte[] soundBank = new byte[manifestResourceStream.Length];
                manifestResourceStream.Read(soundBank, 0, soundBank.Length);
                R2API.SoundAPI.SoundBanks.Add(soundBank);
            }
        }

        /// <summary>
        /// Builds the tracking indicator: hides child 1 and gives child 2 a new crosshair sprite in
        /// the banshee color.
        /// </summary>
        private static void CreateUI()
        {
            // create source 
            bansheeIndicator = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Huntress/HuntressTrackingIndicator.prefab").WaitForCompletion(), "BansheeTracker", false);

            // Children are reached by position, so this depends on the huntress indicator's child
            // order.
            bansheeIndicator.transform.GetChild(1).gameObject.SetActive(false);

            // background
            Sprite baseMercReticle = Addressables.LoadAssetAsync<Sprite>("RoR2/Base/UI/texCrosshair2.png").WaitForCompletion();

            // reticle outline
            Material originalMaterial = bansheeIndicator.transform.GetChild(2).gameObject.GetComponent<SpriteRenderer>().material;
            // The old renderer's material is captured before it is destroyed, then put on the
            // fresh SpriteRenderer.
            GameObject.DestroyImmediate(bansheeIndicator.transform.GetChild(2).gameObject.GetComponent<SpriteRenderer>());
            SpriteRenderer reticleOutlineSprite = bansheeIndicator.transform.GetChild(2).gameObject.AddComponent<SpriteRenderer>();
            reticleOutlineSprite.SetMaterial(originalMaterial);
            reticleOutlineSprite.sprite = baseMercReticle;
            reticleOutlineSprite.color = bansheeColor;
        }

        //simple helper method
        private static GameObject CreateImpactExplosionEffect(string effectName, Material bloodMat, Material decal, float scale = 1)
        {
            // Builds a networked impact effect from the brother slam, swapping given materials
            // onto its fire layers and letting spawn data color them.
            GameObject impactEffect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherSlamImpact.prefab").WaitForCompletion(), effectName, true);

            // Spikes, post-processing, light, foam and dust children are turned off rather than
            // removed.
            impactEffect.transform.Find("Spikes, Small").gameObject.SetActive(false);
            impactEffect.transform.Find("PP").gameObject.SetActive(false);
            impactEffect.transform.Find("Point light").gameObject.SetActive(false);


            // flash lines
            impactEffect.transform.Find("Flash Lines").GetComponent<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matOpaqueDustLargeDirectional.mat").WaitForCompletion();

            // flash lines ground
            impactEffect.transform.GetChild(3).GetComponent<ParticleSystemRenderer>().material = bloodMat;

            // flash lines fire
            impactEffect.transform.Find("Flash Lines, Fire").GetComponent<ParticleSystemRenderer>().material = bloodMat;

            // directional
            impactEffect.transform.GetChild(6).GetComponent<ParticleSystemRenderer>().material = bloodMat;

            // fire
            impactEffect.transform.Find("Fire").GetComponent<ParticleSystemRenderer>().material = bloodMat;




            // Fire, fire flash lines and child 6 get shortened lifetime multipliers of 0.5, 0.3
            // and 0.4.
            ParticleSystem.MainModule main = impactEffect.transform.Find("Fire").GetComponent<ParticleSystem>().main;
            main.startLifetimeMultiplier = .5f;


            main = impactEffect.transform.Find("Flash Lines, Fire").GetComponent<ParticleSystem>().main;
            main.startLifetimeMultiplier = .3f;

            main = impactEffect.transform.GetChild(6).GetComponent<ParticleSystem>().main;
            main.startLifetimeMultiplier = .4f;


            impactEffect.transform.Find("Physics").GetComponent<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/MagmaWorm/matFracturedGround.mat").WaitForCompletion();



            // scorch

            impactEffect.transform.Find("Decal").GetComponent<ThreeEyedGames.Decal>().Material = decal;
            // The decal uses the given material and fades its alpha over up to 10 seconds.
            impactEffect.transform.Find("Decal").GetComponent<AnimateShaderAlpha>().timeMax = 10f;






            impactEffect.transform.Find("FoamSplash").gameObject.SetActive(false);
            impactEffect.transform.Find("FoamBilllboard").gameObject.SetActive(false);
            impactEffect.transform.Find("Dust").gameObject.SetActive(false);
            impactEffect.transform.Find("Dust, Directional").gameObject.SetActive(false);
            // Scale sets the whole effect's local scale; the default of 1 keeps the base size.
            impactEffect.transform.localScale = Vector3.one * scale;

            impactEffect.AddComponent<NetworkIdentity>();

            // Lists the four systems that got the given material, so the color passed in
            // EffectData tints them when the effect spawns.
            ParticleSystemColorFromEffectData colorFromEffectData = impactEffect.AddComponent<ParticleSystemColorFromEffectData>();
            colorFromEffectData.particleSystems = new ParticleSystem[]
            {
                impactEffect.transform.Find("Fire").GetComponent<ParticleSystem>(),
                impactEffect.transform.Find("Flash Lines, Fire").GetComponent<ParticleSystem>(),
                impactEffect.transform.GetChild(6).GetComponent<ParticleSystem>(),
                impactEffect.transform.GetChild(3).GetComponent<ParticleSystem>()
            };
            colorFromEffectData.effectComponent = impactEffect.GetComponent<EffectComponent>();
            Modules.Content.CreateAndAddEffectDef(impactEffect);
            return impactEffect;
        }

        // simple stubber for custom material creation
        public static Material CreateMaterial(string materialName, float emission, Color emissionColor, float normalStrength)
        {
            // Lazily takes the commando's default material as a template for the game's shader,
            // loading it only on the first call.
            if (!commandoMat) commandoMat = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial;
            // Each call instances the template, so returned materials can be edited without
            // touching the commando's.
            Material mat = UnityEngine.Object.Instantiate<Material>(commandoMat);
            Material bundleMat = mainAssetBundle.LoadAsset<Material>(materialName);
            // If the bundle has no material of that name, the shared template itself is returned
            // instead of a copy.
            if (!bundleMat) return commandoMat;
            mat.name = materialName;
            mat.SetColor("_Color", bundleMat.GetColor("_Color"));
            mat.SetTexture("_MainTex", bundleMat.GetTexture("_MainTex"));
            mat.SetColor("_EmColor", emissionColor);
            mat.SetFloat("_EmPower", emission);
            // Emission and normal textures are read from the bundle material's _EmissionMap and
            // _DetailNormalMap properties.
            mat.SetTexture("_EmTex", bundleMat.GetTexture("_EmissionMap"));
            mat.SetTexture("_NormalTex", bundleMat.GetTexture("_DetailNormalMap"));
            mat.SetFloat("_NormalStrength", normalStrength);
            // Cull 0 is off in Unity's cull mode values, so both faces of the mesh are drawn.
            mat.SetFloat("_Cull", 0f);
            mat.SetFloat("_SpecularStrength", 0.2857f);
            mat.SetFloat("_SpecularExponent", 20);
            return mat;
        }

        /// <summary>
        /// Shorter overloads fill defaults of emission 0, black emission color and normal strength
        /// 0; CreateMaterial("x") becomes CreateMaterial("x", 0, black, 0).
        /// </summary>
        public static Material CreateMaterial(string materialName) { return CreateMaterial(materialName, 0f); }
        public static Material CreateMaterial(string materialName, float emission) { return CreateMaterial(materialName, emission, Color.black); }
        public static Material CreateMaterial(string materialName, float emission, Color emissionColor) { return CreateMaterial(materialName, emission, emissionColor, 0f); }
    }
}
