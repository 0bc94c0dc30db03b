/*
 * Plays clips on an assigned Animation component, and does nothing if none is assigned.
 */
using UnityEngine;

public class AnimationPlay : MonoBehaviour
{
    [SerializeField] private Animation self;

    public void Play()
    {
        Play(null);
    }

    public void Play(string animaname)
    {
        if (self != null)
        {
            // A null or empty name, including the parameterless overload's call, plays the default
            // clip instead of a named one.
            if (string.IsNullOrEmpty(animaname))
            {
                Debug.Log("AOVMSDMBVFSBsfBzd");
                self.Play();
            }
            else
            {
                self.Play(animaname);
            }
        }
    }
}
