/*
 * Drives a Jurassic JavaScript object from Unity's lifecycle. Initialize sets objInst, and then
 * Start, Update and OnGUI call the object's member function of the matching lowercase or
 * capitalized name. When both names exist, the lowercase one wins.
 */
using UnityEngine;
using Jurassic.Library;

public class JSComponent : MonoBehaviour {

    public ObjectInstance objInst;
	[HideInInspector]
    public string Name= string.Empty;

    /// <summary>
    /// Start sets these once so the per-frame Update skips property lookups. If objInst is still
    /// null at Start, both stay false and Update never calls the script. OnGUI looks up its
    /// function on every call instead.
    /// </summary>
    bool has_update = false;
    bool has_Update = false;

	// Use this for initialization
	void Start () 
    {
        if (objInst == null) { return; }

        if (objInst.HasProperty("start") ){
            JSUtil.CallMemberFunction( objInst, "start" );
        }
        else if ( objInst.HasProperty( "Start" ) ){
            JSUtil.CallMemberFunction( objInst, "Start" );
        }

        if ( objInst.HasProperty( "update" ) ) {
            has_update = true;
        }
        else if ( objInst.HasProperty( "Update" ) ) {
            has_Update = true;
        }
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (objInst == null) { return; }

        if ( has_update ){
            objInst.CallMemberFunction( "update", null );
        }
        else if ( has_Update ){
            objInst.CallMemberFunction( "Update", null );
        }
	}

    void OnGUI() 
    {
        if (objInst == null) { return; }

        if (objInst.HasProperty("ongui")){
            JSUtil.CallMemberFunction(objInst, "ongui");
        }
        else if (objInst.HasProperty("OnGUI")){
            JSUtil.CallMemberFunction(objInst, "OnGUI");
        }
    }

    public void Initialize( ObjectInstance oi ){
        objInst = oi;
    }

}
