using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class RuntimeAtlasLoader : MonoBehaviour
{
    public string atlasName = string.Empty; //name of the atlas to load for the sprite, set in the editor
    
    void Awake()
    {
        GetComponent<UISprite>().atlas = GetAtlasByName(atlasName); //find the desired atlas using it's name
    }

    void OnDestroy()
    {
        // release the reference to the atlas when this component or gameObject is destroyed
        if(GetComponent<UISprite>() != null)
            GetComponent<UISprite>().atlas = null;
    }

    //finds the reference prefab of the atlas and returns the atlas it holds in its atlasReference variable
    public static UIAtlas GetAtlasByName(string name)
    {
        // Expects a prefab at Resources/Atlas refs/<name> that carries an AtlasReference
        // component.
        GameObject go = Resources.Load("Atlas refs/"+ name) as GameObject;

        if(go == null)
        {
            Debug.LogError("Atlas "+ name +" could not be found");
            // Returning null leaves the sprite with no atlas instead of throwing.
            return null;
        }

        return go.GetComponent<AtlasReference>().atlasReference;
    }
}
