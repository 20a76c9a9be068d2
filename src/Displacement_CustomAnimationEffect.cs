using UnityEngine;

public partial class Displacement_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
}
