using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;

/// <summary>
/// Same held-key scheme as Hare, with more states. Some keys set a transitional bool, and a named
/// coroutine later swaps it for a follow-up state. It needs an Animator on this object.
/// </summary>
public class Arcticwolf : MonoBehaviour
{
    Animator arcticwolf;
    IEnumerator coroutine;
    // Start is called before the first frame update
    void Start()
    {
        arcticwolf = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {

        // Later blocks overwrite earlier ones in the same frame, so S with W held ends in walk.
        if (Input.GetKey(KeyCode.Alpha1) || Input.GetKey(KeyCode.S))
        {
            arcticwolf.SetBool("idle", true);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("lay", false);
            arcticwolf.SetBool("getup", false);
            arcticwolf.SetBool("idlelay", false);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("threat", false);
        }
        // DownArrow walks here, while in Hare it idles.
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.DownArrow))
        {
            arcticwolf.SetBool("walk", true);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("sniffs", false);
            arcticwolf.SetBool("sniffsleft", false);
            arcticwolf.SetBool("sniffsright", false);
        }
        if (Input.GetKey(KeyCode.A))
        {
            arcticwolf.SetBool("walkleft", true);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("sniffs", false);
            arcticwolf.SetBool("sniffsleft", false);
            arcticwolf.SetBool("sniffsright", false);
        }
        if (Input.GetKey(KeyCode.D))
        {
            arcticwolf.SetBool("walkright", true);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("sniffs", false);
            arcticwolf.SetBool("sniffsleft", false);
            arcticwolf.SetBool("sniffsright", false);
        }
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.Keypad5))
        {
            arcticwolf.SetBool("trot", true);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("growl", false);

        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            arcticwolf.SetBool("trotleft", true);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("growl", false);

        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            arcticwolf.SetBool("trotright", true);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("growl", false);
        }
        // Each Keypad run direction also sets its matching sniffs bool and clears the other two.
        if (Input.GetKey(KeyCode.Keypad8))
        {
            arcticwolf.SetBool("run", true);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("sniffs", true);
            arcticwolf.SetBool("sniffsleft", false);
            arcticwolf.SetBool("sniffsright", false);

        }
        if (Input.GetKey(KeyCode.Keypad4))
        {
            arcticwolf.SetBool("runleft", true);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("jump", false);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("sniffsleft", true);
            arcticwolf.SetBool("sniffsright", false);
            arcticwolf.SetBool("sniffs", false);
        }
        if (Input.GetKey(KeyCode.Keypad6))
        {
            arcticwolf.SetBool("runright", true);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("jump", false);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("sniffsleft", false);
            arcticwolf.SetBool("sniffsright", true);
            arcticwolf.SetBool("sniffs", false);
        }
        // Jump clears only the run bools; other active states stay set alongside it.
        if (Input.GetKey(KeyCode.Space))
        {
            arcticwolf.SetBool("jump", true);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("run", false);
            // Coroutines are started by name, so these strings must match the method names. A held
            // key starts one more instance every frame, so the revert repeats until its delay has
            // passed after release.
            StartCoroutine("run");
            run();

        }
        // Lay is transitional: after 1.3 s the idlelay coroutine replaces it with idlelay.
        if (Input.GetKey(KeyCode.Alpha2))
        {
            arcticwolf.SetBool("lay", true);
            arcticwolf.SetBool("idle", false);
            StartCoroutine("idlelay");
            idlelay();

        }
        // Getup, eat and howl share the idle coroutine, which clears all three when it fires.
        if (Input.GetKey(KeyCode.Alpha4))
        {
            arcticwolf.SetBool("getup", true);
            arcticwolf.SetBool("idlelay", false);
            arcticwolf.SetBool("sleep", false);
            StartCoroutine("idle");
            idle();

        }

        if (Input.GetKey(KeyCode.I))
        {
            arcticwolf.SetBool("growl", true);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("threat", false);
            arcticwolf.SetBool("attack", false);
            arcticwolf.SetBool("walk", false);
            arcticwolf.SetBool("walkleft", false);
            arcticwolf.SetBool("walkright", false);
            arcticwolf.SetBool("trot", false);
            arcticwolf.SetBool("trotleft", false);
            arcticwolf.SetBool("trotright", false);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            arcticwolf.SetBool("hit", false);
        }

        if (Input.GetKey(KeyCode.O))
        {
            arcticwolf.SetBool("threat", true);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("idle", false);
            arcticwolf.SetBool("attack", false);
            arcticwolf.SetBool("hit", false);
        }
        // Attack turns into growl after 1.4 s through the growl coroutine, which also clears hit.
        if (Input.GetKey(KeyCode.P))
        {
            arcticwolf.SetBool("attack", true);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("threat", false);
            StartCoroutine("growl");
            growl();

        }
        if (Input.GetKey(KeyCode.Alpha5))
        {
            arcticwolf.SetBool("eat", true);
            arcticwolf.SetBool("idle", false);
            StartCoroutine("idle");
            idle();
        }
        // Sleep does not stop a pending idlelay coroutine. If it is pressed within 1.3 s of
        // Alpha2, idlelay is set true again afterwards.
        if (Input.GetKey(KeyCode.Alpha3))
        {
            arcticwolf.SetBool("sleep", true);
            arcticwolf.SetBool("idlelay", false);
            arcticwolf.SetBool("lay", false);
        }
        if (Input.GetKey(KeyCode.Alpha6))
        {
            arcticwolf.SetBool("howl", true);
            arcticwolf.SetBool("idle", false);
            StartCoroutine("idle");
            idle();
        }

        // Die has no revert and clears only growl and threat.
        if (Input.GetKey(KeyCode.Alpha0))
        {
            arcticwolf.SetBool("die", true);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("threat", false);
        }
        // Hit turns into growl after 0.5 s. A growl coroutine still pending from P will clear hit
        // too.
        if (Input.GetKey(KeyCode.Alpha9))
        {
            arcticwolf.SetBool("hit", true);
            arcticwolf.SetBool("growl", false);
            arcticwolf.SetBool("threat", false);
            StartCoroutine("hit");
            hit();
        }
        // Runattack shares the run coroutine with jump, so both end in run after 1.1 s.
        if (Input.GetKey(KeyCode.Keypad7))
        {
            arcticwolf.SetBool("runattack",true);
            arcticwolf.SetBool("run", false);
            arcticwolf.SetBool("runleft", false);
            arcticwolf.SetBool("runright", false);
            StartCoroutine("run");
            run();

        }
    }
    /// <summary>
    /// Fires 1.0 s later for getup, eat and howl alike. It sets idle no matter which of them
    /// started it.
    /// </summary>
    IEnumerator idle()
    {
        yield return new WaitForSeconds(1.0f);
        arcticwolf.SetBool("getup", false);
        arcticwolf.SetBool("idle", true);
        arcticwolf.SetBool("eat", false);
        arcticwolf.SetBool("howl", false);
    }
    /// <summary>
    /// Fires 1.1 s later for both jump and runattack, and leaves run set.
    /// </summary>
    IEnumerator run()
    {
        yield return new WaitForSeconds(1.1f);
        arcticwolf.SetBool("jump", false);
        arcticwolf.SetBool("runattack", false);
        arcticwolf.SetBool("run", true);
    }
    IEnumerator idlelay()
    {
        yield return new WaitForSeconds(1.3f);
        arcticwolf.SetBool("lay", false);
        arcticwolf.SetBool("idlelay", true);
    }
    IEnumerator growl()
    {
        yield return new WaitForSeconds(1.4f);
        arcticwolf.SetBool("attack", false);
        arcticwolf.SetBool("growl", true);
        arcticwolf.SetBool("hit", false);
    }
    /// <summary>
    /// The shortest delay here, so a hit returns to growl before any other revert fires.
    /// </summary>
    IEnumerator hit()
    {
        yield return new WaitForSeconds(0.5f);
        
        arcticwolf.SetBool("hit", false);
        arcticwolf.SetBool("growl", true);
    }
}
