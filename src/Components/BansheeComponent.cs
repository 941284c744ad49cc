/*
 * Builds the thruster visuals and sound at Start by copying parts of the shared jet effect onto
 * child transforms of the character model. After that, visibility follows two independent
 * requests: one from EnableThrusters/DisableThrusters and one from SetChargeThrustersEnabled. The
 * thrusters show while either request is set. Requests made before Start finishes are only
 * recorded and are applied once setup ends. A charge effect handed in through
 * SetChargeEffectTransform is moved every frame to the centre of the four thruster points.
 */
using BansheeMod.Modules;
using BansheeMod.BansheeCharacter;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using AK;
using BansheeMod.BansheeCharacter.Content;

namespace BansheeMod.BansheeCharacter.Components
{
    public class BansheeComponent : MonoBehaviour
    {
        protected ChildLocator childLocator;
        protected CharacterBody characterBody;
        /// <summary>
        /// Last visibility actually applied, returned by GetThrustersEnabled; it stays false until
        /// Start has run.
        /// </summary>
        private bool thrustersEnabled = false;
        private Transform thrusterModel, thrusterLeft, thrusterRight, thrusterBackLeft, thrusterBackRight;
        private Transform chargeEffectTransform;
        /// <summary>
        /// Guards the visibility and charge-position methods, because the thruster transforms are
        /// unset until Start assigns them.
        /// </summary>
        private bool thrustersInitialized;
        /// <summary>
        /// The two request flags are kept apart so clearing one, such as a charge ending, does not
        /// hide thrusters the other still wants.
        /// </summary>
        private bool thrustersRequested;
        private bool chargeThrustersRequested;

        void Start()
        {
            characterBody = gameObject.GetComponent<CharacterBody>();
            // Assumes the model carries a CharacterModel with a child locator; if it does not,
            // Start throws here and no thruster setup happens.
            childLocator = characterBody.modelLocator.modelTransform.gameObject.GetComponent<CharacterModel>().childLocator;

            GameObject jetEffect = BansheeAssets.jetEffect;

            //thrusters
            thrusterModel = childLocator.FindChild("ThrusterModel");
            thrusterLeft = childLocator.FindChild("ThrusterLeft");
            thrusterRight = childLocator.FindChild("ThrusterRight");
            thrusterBackLeft = childLocator.FindChild("ThrusterBackLeft");
            thrusterBackRight = childLocator.FindChild("ThrusterBackRight");
            // Hidden at first; the visibility update at the end of Start sets the state that was
            // actually requested.
            thrusterModel.gameObject.SetActive(false);
            //a A kinematic Rigidbody to simulate the thrusters

            var MageJetsRigidbody = thrusterModel.gameObject.AddComponent<Rigidbody>();
            MageJetsRigidbody.useGravity = false;
            MageJetsRigidbody.isKinematic = true;
            MageJetsRigidbody.drag = 0f;
            MageJetsRigidbody.angularDrag = 0.05f;
            MageJetsRigidbody.mass = 1f;
            MageJetsRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            MageJetsRigidbody.detectCollisions = true;
            MageJetsRigidbody.interpolation = RigidbodyInterpolation.None;
            MageJetsRigidbody.solverIterations = 6;
            MageJetsRigidbody.sleepThreshold = 5E-3f;
            MageJetsRigidbody.maxAngularVelocity = 7f;
            MageJetsRigidbody.solverVelocityIterations = 1;


            //enables sound
            AkGameObj akGameObj = thrusterModel.gameObject.AddComponent<AkGameObj>();
            akGameObj.scalingFactor = 1f;
            akGameObj.isStaticAfterDelay = false;
            akGameObj.isEnvironmentAware = true;
            akGameObj.isStaticObject = false;
            akGameObj.doOrientation = false;
            akGameObj.forceUpdateEveryFrame = false;
            akGameObj.enabled = true;

            AkEvent[] MageAkEvents = jetEffect.GetComponents<AkEvent>();

            // If the jet effect has no sound events, Start stops here before thrustersInitialized
            // is set, so the thrusters stay hidden and later requests are only recorded.
            if (MageAkEvents.Length == 0) throw new System.InvalidOperationException("Missing thruster sound events on Mage JetsOn.");

            foreach (AkEvent akevent in MageAkEvents)
            {
                // Each source event is copied field by field onto the thruster object. The trigger
                // list goes into a new List so changes to the copy leave the source component's
                // list alone.
                AkEvent thrusterSoundComponent = thrusterModel.gameObject.AddComponent<AkEvent>();
                thrusterSoundComponent.triggerList = new List<int>(akevent.triggerList);
                thrusterSoundComponent.useOtherObject = false;
                thrusterSoundComponent.actionOnEventType = akevent.actionOnEventType;
                thrusterSoundComponent.curveInterpolation = akevent.curveInterpolation;
                thrusterSoundComponent.enableActionOnEvent = akevent.enableActionOnEvent;
                thrusterSoundComponent.data = akevent.data;
                thrusterSoundComponent.useCallbacks = false;
                thrusterSoundComponent.playingId = 0;
                thrusterSoundComponent.soundEmitterObject = thrusterModel.gameObject;
                thrusterSoundComponent.transitionDuration = akevent.transitionDuration;
                thrusterSoundComponent.enabled = akevent.enabled;
            }

            //a Sound destroyer in case the body dies while the full-power jetson is activated
            var thrusterSoundDisabler = thrusterModel.gameObject.AddComponent<AkTriggerDisable>();
            thrusterSoundDisabler.enabled = true;

            //make it glow a bit using a PointLight
            var MageJetsLight = GameObject.Instantiate(BansheeAssets.jetEffect.transform.Find("Point Light"), thrusterModel, false);
            MageJetsLight.localPosition = Vector3.zero;

            // Each jet clone ends 0.3 units above its thruster point with a world rotation of
            // Euler(270, 0, 0). The same 0.03 x 0.03 x 0.3 size is written both as the
            // ObjectScaleCurve base scale and as the current local scale.
            var MageJetsParticlesL = GameObject.Instantiate(BansheeAssets.jetEffect.transform.Find("JetsL"), thrusterLeft, false);
            MageJetsParticlesL.rotation = Quaternion.identity;
            MageJetsParticlesL.Rotate(new Vector3(-90, 0, 0));
            MageJetsParticlesL.localPosition = new Vector3(0f, 0.3f, 0f);
            MageJetsParticlesL.rotation = Quaternion.Euler(270f, 0f, 0f);
            MageJetsParticlesL.GetComponent<ObjectScaleCurve>().baseScale = new Vector3(.03f, 0.03f, 0.3f);
            MageJetsParticlesL.localScale = new Vector3(.03f, 0.03f, 0.3f);

            var MageJetsParticlesR = GameObject.Instantiate(BansheeAssets.jetEffect.transform.Find("JetsR"), thrusterRight, false);
            MageJetsParticlesR.rotation = Quaternion.identity;
            MageJetsParticlesR.Rotate(new Vector3(-90, 0, 0));
            MageJetsParticlesR.localPosition = new Vector3(0f, 0.3f, 0f);
            MageJetsParticlesR.rotation = Quaternion.Euler(270f, 0f, 0f);
            MageJetsParticlesR.GetComponent<ObjectScaleCurve>().baseScale = new Vector3(.03f, 0.03f, 0.3f);
            MageJetsParticlesR.localScale = new Vector3(.03f, 0.03f, 0.3f);

            var MageJetsParticlesBackL = GameObject.Instantiate(BansheeAssets.jetEffect.transform.Find("JetsBackL"), thrusterBackLeft, false);
            MageJetsParticlesBackL.rotation = Quaternion.identity;
            MageJetsParticlesBackL.Rotate(new Vector3(-90, 0, 0));
            MageJetsParticlesBackL.localPosition = new Vector3(0f, 0.3f, 0f);
            MageJetsParticlesBackL.rotation = Quaternion.Euler(270f, 0f, 0f);
            MageJetsParticlesBackL.GetComponent<ObjectScaleCurve>().baseScale = new Vector3(.03f, 0.03f, 0.3f);
            MageJetsParticlesBackL.localScale = new Vector3(.03f, 0.03f, 0.3f);

            var MageJetsParticlesBackR = GameObject.Instantiate(BansheeAssets.jetEffect.transform.Find("JetsBackR"), thrusterBackRight, false);
            MageJetsParticlesBackR.rotation = Quaternion.identity;
            MageJetsParticlesBackR.Rotate(new Vector3(-90, 0, 0));
            MageJetsParticlesBackR.localPosition = new Vector3(0f, 0.3f, 0f);
            MageJetsParticlesBackR.rotation = Quaternion.Euler(270f, 0f, 0f);
            MageJetsParticlesBackR.GetComponent<ObjectScaleCurve>().baseScale = new Vector3(.03f, 0.03f, 0.3f);
            MageJetsParticlesBackR.localScale = new Vector3(.03f, 0.03f, 0.3f);
            // Setup is complete from this point, so the following call applies any request that
            // arrived during Start.
            thrustersInitialized = true;
            UpdateThrusterVisibility();

            // The secondary slot starts with no stocks; SyncSecondaryStock adds them back one at a
            // time when this body's wisp orbs land.
            characterBody.skillLocator.secondary.RemoveAllStocks();
        }

        /// <summary>
        /// Runs after the frame's animation update, so the charge effect follows the thrusters
        /// where they are drawn.
        /// </summary>
        private void LateUpdate()
        {
            UpdateChargeEffectPosition();
        }

        /// <summary>
        /// Passing null stops tracking, because the position update returns when the transform is
        /// missing. A new transform is placed at once rather than on the next frame.
        /// </summary>
        public void SetChargeEffectTransform(Transform effectTransform)
        {
            chargeEffectTransform = effectTransform;
            UpdateChargeEffectPosition();
        }

        /// <summary>
        /// Averages the four thruster points. For example, points at (-1,0,0), (1,0,0), (-1,0,-2)
        /// and (1,0,-2) sum to (0,0,-4), and times 0.25 that gives (0,0,-1).
        /// </summary>
        private void UpdateChargeEffectPosition()
        {
            if (!thrustersInitialized || !chargeEffectTransform) return;
            chargeEffectTransform.position =
                (thrusterLeft.position + thrusterRight.position + thrusterBackLeft.position + thrusterBackRight.position) *
                0.25f;
        }

        public void EnableThrusters()
        {
            thrustersRequested = true;
            UpdateThrusterVisibility();
        }

        public void DisableThrusters()
        {
            thrustersRequested = false;
            UpdateThrusterVisibility();
        }

        public void SetChargeThrustersEnabled(bool enabled)
        {
            chargeThrustersRequested = enabled;
            UpdateThrusterVisibility();
        }

        /// <summary>
        /// All five objects are switched together, and the state used is the OR of both request
        /// flags.
        /// </summary>
        private void UpdateThrusterVisibility()
        {
            if (!thrustersInitialized) return;
            bool active = thrustersRequested || chargeThrustersRequested;
            thrusterModel.gameObject.SetActive(active);
            thrusterLeft.gameObject.SetActive(active);
            thrusterRight.gameObject.SetActive(active);
            thrusterBackLeft.gameObject.SetActive(active);
            thrusterBackRight.gameObject.SetActive(active);
            thrustersEnabled = active;
        }

        public bool GetThrustersEnabled()
        {
            return thrustersEnabled;
        }
    }
}
