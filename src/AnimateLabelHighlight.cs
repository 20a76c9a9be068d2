using UnityEngine;

public class AnimateLabelHighlight : MonoBehaviour 
{
    // With a UILabel it is currently not a good idea to target mLabel
    // directly since the UILabel.drawCall.material is an instance of
    // the FontMat of the UILabel and everything gets nasty when animating
    // such instances.
    //
    // A simple way around this is to create a copy of the font with a copy
    // of the material for each label that needs to be animated. 
    //
    // This way just the animated label has its material animated but
    // everything else isn't affected.
    public UILabel mLabel;
    
    public float speedFactor = 1f;

    void Start()
    {
        if( mLabel == null )
        {
            mLabel = GetComponent<UILabel>();
        }
    }

    /// <summary>
    /// Throws every frame if no UILabel was assigned or found in Start.
    /// </summary>
    void Update ()
    {
        // only animate the material if labels and drawcalls etc exist
        if( mLabel.drawCall != null && mLabel.drawCall.dynamicMaterial != null )
        {
            // The offset wraps into 0..1, so with speedFactor 1 the shader value cycles once per
            // second.
            mLabel.drawCall.dynamicMaterial.SetFloat( "_uvOffset", Mathf.Repeat( Time.time * speedFactor, 1 ) );
        }
    }
}
