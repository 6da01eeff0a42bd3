/*
 * Unity component that hides its own GameObject when clicked and shows it again through Show.
 */
using UnityEngine;

namespace DalraDor.Module.DalraDor2;

internal class VideoOpenErrorDialog : MonoBehaviour
{
    public void OnClick()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}
