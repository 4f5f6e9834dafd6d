/*
 * Handles a back button press: after a 0.37 second coroutine delay, it switches the shared
 * ButtonsTouchCheck instance back to the entry page buttons, showing them and hiding the options
 * buttons.
 */
using System.Collections;
using UnityEngine;

namespace GalneNex
{
    public class ButtonBack : MonoBehaviour
    {
        public void ButtonAction(Vector3 touchPos)
        {
            StartCoroutine(WaitMe(0.37f));
        }

        IEnumerator WaitMe(float sec)
        {
            yield return new WaitForSeconds(sec);
            DoAction();
        }
        
        private void DoAction()
        {
            // Makes the entry page array the current button set before visibility is toggled.
            ButtonsTouchCheck.instance.buttonsTransforms =
                ButtonsTouchCheck.instance.buttonsEntryPage;
            ButtonsTouchCheck.SetActiveButtons(ButtonsTouchCheck.instance.buttonsEntryPage, true);
            ButtonsTouchCheck.SetActiveButtons(ButtonsTouchCheck.instance.buttonsOptions, false);
        }
    }
}
