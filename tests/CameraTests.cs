using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using Xunit;

/// <summary>
/// The camera and the video probes: the page's camera commands, and what a probe sees.
/// </summary>
public class CameraTests
{
    /// <summary>
    /// SwitchCameraTo3D false turns the editor's camera to the top view: orthographic, looking
    /// straight down.
    /// </summary>
    [Fact]
    public void SwitchCameraTo3DFalseGivesTheTopView()
    {
        Harness.Start("edit", "scene.json");
        Assert.False(Camera.main.orthographic);

        Harness.Send("""SetCommand {"cmd":"SwitchCameraTo3D","enable":false}""");

        Assert.True(Camera.main.orthographic);
        Assert.True(Vector3.Angle(Vector3.down, Camera.main.transform.forward) < 0.1f, "the camera looks along " + Camera.main.transform.forward);
    }

    /// <summary>
    /// CameraFlyToBest flies the camera to look at the object.
    /// </summary>
    [Fact]
    public void CameraFlyToBestAimsAtTheObject()
    {
        Harness.Start("edit", "scene.json");
        Harness.Send("""SetCommand {"cmd":"CreatePlacement","id":"box1","uid":"box1","bundleId":"P1","pos":[9,0,-7]}""");

        Harness.Send("""SetCommand {"cmd":"CameraFlyToBest","uid":"box1"}""");
        EngineLoop.RunFrames(10);

        Transform cam = Camera.main.transform;
        Vector3 toBox = new Vector3(9, 0, -7) - cam.position;
        Assert.True(Vector3.Angle(toBox, cam.forward) < 0.1f, "the camera looks along " + cam.forward + ", the box is along " + toBox);
    }

    /// <summary>
    /// SetVideoProbeParam lengthens the probe's view from 10 to 20 m; CheckViewFrustum then finds
    /// the probe (at 0,2,0, looking along z) seeing a point 15 m in front of it, and no probe
    /// seeing a point behind it.
    /// </summary>
    [Fact]
    public void AVideoProbeSeesAPointInFrontWithinItsLengthAndNotOneBehind()
    {
        Harness.Start("edit", "probe_scene.json");
        VideoProbe probe = (VideoProbe)UserObjectManager.Instance.FindObject("cam1");

        Harness.Send("""SetCommand {"cmd":"SetVideoProbeParam","uid":"cam1","videoProbe":{"field":"40","length":"20"}}""");
        Assert.Equal(40f, probe.fieldOfView);
        Assert.Equal(20f, probe.viewLength);

        Harness.Send("""SetCommand [{"cmd":"CheckViewFrustum","viewFrustumOwerUid":"cam1","targetPoint":[0,2,15],"toBuffer":"front"},{"cmd":"CheckViewFrustum","viewFrustumOwerUid":"cam1","targetPoint":[0,2,-5],"toBuffer":"behind"}]""");
        Assert.Equal(new BaseObject[] { probe }, (List<BaseObject>)ObjectManager.Instance.RunBuffer["front"]);
        Assert.Empty((List<BaseObject>)ObjectManager.Instance.RunBuffer["behind"]);
    }

    /// <summary>
    /// CheckViewFrustumOnPath whose object buffer holds an empty list (what CheckViewFrustum
    /// left for a point no probe sees) finds nothing and leaves its buffer unset; nothing throws.
    /// </summary>
    [Fact]
    public void ViewFrustumOnPathWithAnEmptyObjectBufferFindsNothing()
    {
        Harness.Start("edit", "probe_scene.json");
        Harness.Send("""SetCommand {"cmd":"CheckViewFrustum","viewFrustumOwerUid":"cam1","targetPoint":[0,2,-5],"toBuffer":"behind"}""");

        Harness.NoErrorsWhile(() => Harness.Send("""SetCommand {"cmd":"CheckViewFrustumOnPath","viewFrustumOwerUid":"cam1","targetObjectFromBuffer":"behind","pathData":[[0,2,5]],"toBuffer":"onPath"}"""));

        Assert.False(ObjectManager.Instance.RunBuffer.ContainsKey("onPath"));
    }
}
