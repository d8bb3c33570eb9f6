using UnityEngine;

namespace LetterboxCamera
{
    public class PlayerScrollScript : MonoBehaviour
    {
        public float speed = 1;
        // Start is called before the first frame update
        void Start()
        {

        }

        void FixedUpdate()
        {
            Vector3 dirVec = new Vector3(1, 0, 0);
            // Speed is world units per physics step, never scaled by elapsed time.
            dirVec = speed * dirVec;
            gameObject.transform.position += dirVec;
        }
    }

}
