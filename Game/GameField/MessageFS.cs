/*
 * Writes a message into the child Text and destroys the object after ShowTime seconds; Reset
 * destroys it at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameField
{
    public class MessageFS : MonoBehaviour
    {
        public float ShowTime = 2f;

        public void ShowMessage(string message)
        {
            GetComponentInChildren<Text>().text = message;
            Destroy(gameObject, ShowTime);
        }

        public void Reset()
        {
            Destroy(gameObject);
        }
    }
}
