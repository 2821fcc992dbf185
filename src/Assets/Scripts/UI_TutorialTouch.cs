/*
 * Pauses the game and steps through child objects named step1, step2 and onward, one per tap.
 * After the last step it destroys itself and sets timeScale back to 1.
 */
using UnityEngine;

public class UI_TutorialTouch : MonoBehaviour
{
    float _realTime;
    const float _delay = 1f;
    int _step = 1;

    private void OnEnable()
    {
        UIEventListener.Get(util.Find(gameObject, "collider")).onClick = OnClick_Touch;
        GetStepGo(1).SetActive(true);

        Time.timeScale = 0f;
        // Real time is used because timeScale 0 stops scaled time. The one-second guard counts
        // only from enabling, so it delays the first tap only.
        _realTime = Time.realtimeSinceStartup;
    }

    private void OnClick_Touch(GameObject go)
    {
        if (_realTime + _delay > Time.realtimeSinceStartup)
            return;

        GetStepGo(_step).SetActive(false);
        ++_step;

        var nextGo = GetStepGo(_step);
        // A missing stepN child means the sequence is over.
        if (nextGo == null)
        {
            Destroy(gameObject);
            Time.timeScale = 1f;
        }
        else
        {
            nextGo.gameObject.SetActive(true);
        }
    }

    GameObject GetStepGo(int step)
    {
        var tr = transform.Find(string.Format("step{0}", step));
        if (tr == null)
            return null;

        return tr.gameObject;
    }
}
