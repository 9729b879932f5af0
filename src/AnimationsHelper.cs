/*
 * Plays short UI effects on game objects and spawns a floating money-change label. Each effect
 * makes sure the target has an Animator and gives it the shared controller loaded from Resources.
 * It then passes the work to the PlayAnimation coroutine, which runs on the LevelManager singleton
 * so the effect keeps going after the calling method returns. PlayAnimation starts the named
 * state, waits one clip length per loop, sets the "Stop" trigger on the last loop and then runs an
 * optional callback. State names must match clip names in the controller, because the clip length
 * is looked up by the same string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationsHelper : MonoBehaviour
{
    public AnimationsHelper()
    {        
    }

    public static void StartMoneyDeductionAnimation(GameObject parent, string text)
    {
        // A new prefab instance is created on every call, and the callback passed below destroys
        // it. Passing false to SetParent keeps the prefab's local layout under the parent.
        GameObject anim = Instantiate(Resources.Load("Prefabs/Animations/MoneyDeduction", typeof(GameObject)) as GameObject);
        anim.transform.SetParent(parent.transform, false);
        UnityEngine.UI.Text txt = anim.GetComponentInChildren<UnityEngine.UI.Text>();
        // The text must not be empty. Its first character picks the colour: '-' gives orange-red,
        // "+0" gives cyan and any other '+' gives green. Any other text keeps the prefab's colour.
        if (text[0] == '-')
        {
            txt.color = Utility.ColorFromInt(255, 51, 0);
        } else if (text[0] == '+')
        {

            if (text == "+0")
            {
                txt.color = Utility.ColorFromInt(0, 255, 255);
            }
            else 
            {
                txt.color = Utility.ColorFromInt(0, 255, 0);

            }
        }
        txt.text = text;
        // With loopCount 1 the coroutine waits one clip length, sets "Stop" and then destroys the
        // label through the callback.
        Singleton<LevelManager>.Instance.StartCoroutine(PlayAnimation(anim, "MoneyDeduction", 1, () => { Destroy(anim); }));
    }

    public static void ShakeNZoom(GameObject parent)
    {
        Animator animator = parent.GetComponent<Animator>();
        if (animator == null)
        {
            animator = parent.AddComponent<Animator>();
        }
        
        // The controller is reassigned on every call, which replaces any controller the object
        // already had.
        animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Common/CommonController");
        Singleton<LevelManager>.Instance.StartCoroutine(PlayAnimation(parent, "ShakeNZoom", 1));
    }

    public static Animator ZoomInZoomOut(GameObject parent)
    {
        Animator animator = parent.GetComponent<Animator>();
        if (animator == null)
        {
            animator = parent.AddComponent<Animator>();
        }
        animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Common/CommonController");
        // loopCount defaults to 0, so the state just plays with no wait and no "Stop". The
        // returned Animator, or StopAnimation, is how the caller ends it.
        Singleton<LevelManager>.Instance.StartCoroutine(PlayAnimation(parent, "ZoomInZoomOut"));
        return animator;
    } 

    public static Animator ZoomInZoomOut2(GameObject parent)
    {
        Animator animator = parent.GetComponent<Animator>();
        if (animator == null)
        {
            animator = parent.AddComponent<Animator>();
        }
        animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Common/CommonController");
        Singleton<LevelManager>.Instance.StartCoroutine(PlayAnimation(parent, "ZoomInZoomOut2"));
        return animator;
    }

    /// <summary>
    /// Searches the controller's clips in order and returns the first whose name matches exactly.
    /// It returns null when there is no Animator.
    /// </summary>
    public static AnimationClip FindAnimationClip(Animator animator, string name)
    {
        if (!animator)
        {
            return null;
        }

        foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
        {
            if (clip.name == name)
            {
                return clip;
            }
        }
        return null; // no clip by that name
    }

    public static IEnumerator PlayAnimation(GameObject obj, string animationName, int loopCount = 0, UnityEngine.Events.UnityAction callback = null)
    {
        Animator animator = obj.GetComponent<Animator>();        
        AnimationClip anim = FindAnimationClip(animator, animationName);        

        if (animator != null && animator.isActiveAndEnabled)
        {
            animator.Play(animationName);

            // Trace for loopCount 2: the first pass decrements to 1 and waits; the second
            // decrements to 0, sets "Stop" and waits again. The loop also ends early if the
            // Animator is destroyed or disabled.
            while (loopCount > 0 && animator != null && animator.isActiveAndEnabled)
            {
                loopCount--;
                if (loopCount == 0)
                {
                    animator.SetTrigger("Stop");
                }
                yield return new WaitForSeconds(anim.length);
            }
        }

        // The callback runs even when no animation played, so the money label is still destroyed.
        if (callback != null)
        {
            callback();
        }
        
        yield return null;
    }

    /// <summary>
    /// Sets the same trigger PlayAnimation uses on its last loop, which ends a state started with
    /// loopCount 0.
    /// </summary>
    public static void StopAnimation(GameObject obj)
    {
        Animator animator = obj.GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger("Stop");
        }
    }
}
