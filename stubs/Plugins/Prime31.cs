// Stand-in for Prime31's share plugin object: holds the GameObject that receives its callbacks
// and sends it OnCancelled when a share is cancelled.
using UnityEngine;

namespace Prime31
{
    public class Diffusion : MonoBehaviour
    {
        public GameObject eventReceiver;

        public void Cancelled()
        {
            if (eventReceiver != null) eventReceiver.SendMessage("OnCancelled", SendMessageOptions.DontRequireReceiver);
        }
    }
}
