/*
 * Attack contract whose Trigger returns an IEnumerator, the form a Unity coroutine takes.
 */
using System.Collections;
using UnityEngine;

public interface IAttack
{
	IEnumerator Trigger ();
}
