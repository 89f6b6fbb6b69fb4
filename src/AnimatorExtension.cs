using UnityEngine;

// Parameter setters that do nothing on a missing animator or one without a controller.
public static class AnimatorExtension
{
    public static void SafeSetBool(this Animator _animator, int _id, bool _value)
    {
        if (CanSet(_animator))
        {
            _animator.SetBool(_id, _value);
        }
    }

    public static void SafeSetBool(this Animator _animator, string _name, bool _value)
    {
        if (CanSet(_animator))
        {
            _animator.SetBool(_name, _value);
        }
    }

    public static void SafeSetFloat(this Animator _animator, int _id, float _value)
    {
        if (CanSet(_animator))
        {
            _animator.SetFloat(_id, _value);
        }
    }

    /// <summary>
    /// Both checks are needed: an animator without a controller has no parameters, so setting one
    /// would fail. Either way the call is skipped.
    /// </summary>
    private static bool CanSet(Animator _animator)
    {
        return _animator != null && _animator.runtimeAnimatorController != null;
    }
}
