/*
 * Stores the last value passed to Invoke, then notifies the listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class UpdateEvent<T> : UnityEvent<T> {
  public T currentValue;

  public new void Invoke(T currentValue) {
    this.currentValue = currentValue;
    base.Invoke(currentValue);
  }
}
