/*
 * A network message that carries one object id. On receipt it finds the CharacterBody with that id
 * and adds one secondary stock, never going past maxStock. Serialize and Deserialize read and
 * write the same single field, and the parameterless constructor allows an empty instance to be
 * made before Deserialize fills it.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2.Networking;

namespace BansheeMod.BansheeCharacter.Components {
    public class SyncSecondaryStock : INetMessage, ISerializableObject {
        private NetworkInstanceId netId;

        public SyncSecondaryStock() {
        }

        public SyncSecondaryStock(NetworkInstanceId netId) {
            this.netId = netId;
        }

        public void Deserialize(NetworkReader reader) {
            this.netId = reader.ReadNetworkId();
        }

        public void OnReceived() {
            GameObject gameObject = Util.FindNetworkObject(this.netId);
            CharacterBody body = gameObject ? gameObject.GetComponent<CharacterBody>() : null;
            if (!gameObject || !body) return;
            // For example, 2 of 3 stocks becomes 3, while 3 of 3 stays unchanged.
            if (body.skillLocator.secondary && body.skillLocator.secondary.stock < body.skillLocator.secondary.maxStock) {
                body.skillLocator.secondary.stock++;
            }
        }

        public void Serialize(NetworkWriter writer) {
            writer.Write(this.netId);
        }
    }
}
