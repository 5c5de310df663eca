using System.Collections.Generic;
using UnityEngine;

namespace CIG
{
    /// <summary>
    /// Saves the state of its object's components under the object's name. On Start it loads the
    /// stored dictionary and hands it to their OnDeserialize, then calls their OnDeserialized;
    /// Serialize collects their OnSerialize and stores it.
    /// </summary>
    public class Serializing : MonoBehaviour
    {
        private void Start()
        {
            Dictionary<string, object> values = IXBERO.Storage.Storage.Load(gameObject.name);
            SendMessage("OnDeserialize", values, SendMessageOptions.DontRequireReceiver);
            SendMessage("OnDeserialized", null, SendMessageOptions.DontRequireReceiver);
        }

        public void Serialize()
        {
            var values = new Dictionary<string, object>();
            SendMessage("OnSerialize", values, SendMessageOptions.DontRequireReceiver);
            IXBERO.Storage.Storage.Save(gameObject.name, values);
        }
    }
}
