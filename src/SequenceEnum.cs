/*
 * Array-backed enumerator over Vector3 points that can be rewound with Reset and walked again, so
 * one instance can serve repeated passes over a path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
    
public class SequenceEnum : IEnumerator<Vector3>, IEnumerator, System.IDisposable
{
  public Vector3[] _sequence;
  /// <summary>
  /// -1 means before the first element; MoveNext must be called before Current.
  /// </summary>
  private int pos = -1;

  public SequenceEnum(Vector3[] m_sequence)
  {
    this._sequence = m_sequence;
  }

  public bool MoveNext()
  {
    ++this.pos;
    return this.pos < this._sequence.Length;
  }

  public void Reset()
  {
    this.pos = -1;
  }

  void System.IDisposable.Dispose()
  {
  }

  object IEnumerator.Current
  {
    get
    {
      return (object) this.Current;
    }
  }

  public Vector3 Current
  {
    get
    {
      try
      {
        return this._sequence[this.pos];
      }
      catch (IndexOutOfRangeException)
      {
        // Reading Current before the first MoveNext or after the end raises
        // InvalidOperationException instead of an index error.
        throw new InvalidOperationException();
      }
    }
  }
}
