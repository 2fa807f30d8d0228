using UnityEngine;
using Xunit;

public class WorldCoordsTests {
	// The scene the bounds are measured in: an orthographic camera and the WorldCoords script.
	static WorldCoords Load(Vector3 cameraAt, float size){
		Engine.Reset();
		Engine.RegisterScene("Test", () => {
			GameObject cam = new GameObject("Main Camera");
			cam.AddComponent<Camera>().orthographicSize = size;
			cam.transform.position = cameraAt;
			new GameObject("World").AddComponent<WorldCoords>();
		});
		Engine.LoadScene("Test");
		return (WorldCoords)Object.FindObjectOfType(typeof(WorldCoords));
	}

	[Fact]
	public void AwakeMeasuresTheWorldTheCameraSeesOnePixelShort(){
		WorldCoords wC = Load(new Vector3(0, 0, -10), 5);
		float perPixel = 10f / Screen.height;
		Assert.Equal((Screen.height - 1) * perPixel, wC.worldHeight, 3);
		Assert.Equal((Screen.width - 1) * perPixel, wC.worldWidth, 3);
		Assert.Equal(-Screen.width / 2f * perPixel, wC.worldBottomLeft.x, 3);
		Assert.Equal(-5f, wC.worldBottomLeft.y, 3);
		Assert.Equal(-101f, wC.hidden.z);
	}

	[Fact]
	public void BoundsFollowTheCameraPositionAndSize(){
		WorldCoords wC = Load(new Vector3(3, -2, -10), 10);
		Assert.Equal(3 - Screen.width / 2f * 20f / Screen.height, wC.worldBottomLeft.x, 3);
		Assert.Equal(-12f, wC.worldBottomLeft.y, 3);
		Assert.Equal((Screen.height - 1) * 20f / Screen.height, wC.worldHeight, 3);
		// the points lie at the near clip plane in front of the camera
		Assert.Equal(-10f + Camera.main.nearClipPlane, wC.worldTopRight.z, 3);
	}
}
