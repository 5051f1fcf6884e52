using UnityEngine;

// The other half of Move (MoveObject.cs): its public fields.
public partial class Move
{
    public Vector3 pos;
    public float speed;
    public float spacing;
}
