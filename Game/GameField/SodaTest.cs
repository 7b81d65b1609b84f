using System.Collections;
using UnityEngine;

namespace GameField
{
    // The Soda burp ("SodaEffect" in the scene): shakes the vines from the given height while the lines crawl up
    public class SodaTest : MonoBehaviour
    {
        public float Duration = 2f;

        public bool InProgress { get; private set; }

        /// <summary>
        /// Only Y moves, so X and Z keep the effect's scene position. Each call starts its own
        /// coroutine, and whichever one finishes clears InProgress.
        /// </summary>
        public void Play(float worldY)
        {
            transform.position = new Vector3(transform.position.x, worldY, transform.position.z);
            StartCoroutine(Burp());
        }

        private IEnumerator Burp()
        {
            InProgress = true;
            yield return new WaitForSeconds(Duration);
            InProgress = false;
        }
    }
}
