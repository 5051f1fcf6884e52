/*
 * Keypresses shift a stored target sideways by a fixed step, and each frame the object glides
 * toward that target.
 */
using System;
using UnityEngine;

[Serializable]
public partial class Move : MonoBehaviour
{
	public Move()
	{
		speed = 1.5f;
		spacing = 1f;
	}

	public virtual void Start() =>
		pos = transform.position;

	public virtual void Update()
	{
		if (Input.GetKeyDown(KeyCode.D))
			pos.x = pos.x - spacing;
		if (Input.GetKeyDown(KeyCode.A))
			pos.x = pos.x + spacing;
		// Moves at most speed * deltaTime per frame, so a 1-unit step at 1.5 takes about 0.67
		// seconds.
		transform.position = Vector3.MoveTowards(transform.position, pos, speed * Time.deltaTime);
	}

	public virtual void Main()
	{
	}
}
