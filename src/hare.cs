using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;

/// <summary>
/// Sets Animator bools from held keys. It needs an Animator on the same object, fetched in Start;
/// the bool names must match that controller's parameters.
/// </summary>
public class Hare : MonoBehaviour
{
    Animator hare;
    IEnumerator  coroutine;
    // Start is called before the first frame update
    void Start()
    {
        hare = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {

        // The blocks run in order every frame. When several keys are held, the last matching
        // block's bools win, so S plus W ends in walk.
        if (Input.GetKey(KeyCode.Alpha1) || Input.GetKey(KeyCode.S) ||Input.GetKey(KeyCode.DownArrow))
        {
            // Idle does not clear jump or die. A pending jump revert still switches to run 0.7 s
            // later.
            hare.SetBool("idle", true); 
            hare.SetBool("walk", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("walkright", false);
            hare.SetBool("run", false);
            hare.SetBool("runleft", false);
            hare.SetBool("runright", false);
            hare.SetBool("look", false);
            hare.SetBool("eat", false);
      
        }
        if (Input.GetKey(KeyCode.W))
        {
            hare.SetBool("walk", true);
            hare.SetBool("idle", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("walkright", false);
            hare.SetBool("run", false);
            hare.SetBool("runleft", false);
            hare.SetBool("runright", false);
            hare.SetBool("look", false);
            hare.SetBool("eat", false);
            

        }
        if (Input.GetKey(KeyCode.A))
        {
            hare.SetBool("walkleft", true);
            hare.SetBool("walkright", false);
            hare.SetBool("walk", false);
            hare.SetBool("idle", false);
            hare.SetBool("run", false);
            hare.SetBool("runright", false);
            hare.SetBool("runleft", false);
            hare.SetBool("look", false);
            hare.SetBool("eat", false);
        }
        if (Input.GetKey(KeyCode.D))
        {
            hare.SetBool("walkright", true);
            hare.SetBool("walkleft", false);
            hare.SetBool("walk", false);
            hare.SetBool("idle", false);
            hare.SetBool("run", false);
            hare.SetBool("runright", false);
            hare.SetBool("runleft", false);
            hare.SetBool("look", false);
            hare.SetBool("eat", false);
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            hare.SetBool("run", true);
            hare.SetBool("runleft", false);
            hare.SetBool("runright", false);
            hare.SetBool("walkright", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("walk", false);
            hare.SetBool("idle", false);
            hare.SetBool("look", false);
            hare.SetBool("eat", false);

        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            hare.SetBool("runleft", true);
            hare.SetBool("run", false);
            hare.SetBool("runright", false);
            hare.SetBool("walk", false);
            hare.SetBool("walkright", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("idle", false);
            hare.SetBool("look", false);
            hare.SetBool("eat", false);

        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            hare.SetBool("runright", true);
            hare.SetBool("runleft", false);
            hare.SetBool("run", false);
            hare.SetBool("walk", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("walkright", false);
            hare.SetBool("idle", false);
            hare.SetBool("look", false);
            hare.SetBool("eat", false);
        }
        // Jump is the only state here with a timed revert.
        if (Input.GetKey(KeyCode.Space))
        {
            hare.SetBool("jump", true);
            hare.SetBool("run", false);
            hare.SetBool("runleft", false);
            hare.SetBool("runright", false);
            hare.SetBool("walk", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("walkright", false);
            hare.SetBool("idle", false);
            hare.SetBool("look", false);
            hare.SetBool("eat", false);
            // The string must match the iterator method name, so renaming run breaks this call.
            // Each frame Space is held starts another instance, so run keeps being forced until
            // 0.7 s after release.
            StartCoroutine("run");
            run();

        }
        if (Input.GetKey(KeyCode.Alpha2))
        {
            hare.SetBool("look", true);
            hare.SetBool("jump", false);
            hare.SetBool("run", false);
            hare.SetBool("runleft", false);
            hare.SetBool("runright", false);
            hare.SetBool("walk", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("walkright", false);
            hare.SetBool("idle", false);
            hare.SetBool("eat", false);

        }
        if (Input.GetKey(KeyCode.Alpha3))
        {
            // Eat is the only block that clears die; every other state leaves die set.
            hare.SetBool("eat", true);
            hare.SetBool("die", false);
            hare.SetBool("look", false);
            hare.SetBool("jump", false);
            hare.SetBool("run", false);
            hare.SetBool("runleft", false);
            hare.SetBool("runright", false);
            hare.SetBool("walk", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("walkright", false);
            hare.SetBool("idle", false);
        }
        if (Input.GetKey(KeyCode.Alpha4))
        {
            hare.SetBool("die", true);
            hare.SetBool("look", false);
            hare.SetBool("jump", false);
            hare.SetBool("run", false);
            hare.SetBool("runleft", false);
            hare.SetBool("runright", false);
            hare.SetBool("walk", false);
            hare.SetBool("walkleft", false);
            hare.SetBool("walkright", false);
            hare.SetBool("idle", false);
            hare.SetBool("eat", false);
        }
    }

    /// <summary>
    /// Clears jump and sets run after 0.7 s, so a jump always ends in running whatever state came
    /// before.
    /// </summary>
    IEnumerator run()
    {
        yield return new WaitForSeconds(0.7f);
        hare.SetBool("jump", false);
        hare.SetBool("run", true);
    }
}
