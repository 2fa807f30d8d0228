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

	// Awake measures the world the camera sees, one pixel short, from where the camera is and how
	// much it sees.
	[Theory]
	[InlineData(0f, 0f, 5f)]
	[InlineData(3f, -2f, 10f)]
	public void AwakeMeasuresTheWorldTheCameraSeesOnePixelShort(float x, float y, float size){
		WorldCoords wC = Load(new Vector3(x, y, -10), size);
		float perPixel = 2f * size / Screen.height;
		Assert.Equal((Screen.height - 1) * perPixel, wC.worldHeight, 3);
		Assert.Equal((Screen.width - 1) * perPixel, wC.worldWidth, 3);
		Assert.Equal(x - Screen.width / 2f * perPixel, wC.worldBottomLeft.x, 3);
		Assert.Equal(y - size, wC.worldBottomLeft.y, 3);
		Assert.Equal(-101f, wC.hidden.z);
		// the points lie at the near clip plane in front of the camera
		Assert.Equal(-10f + Camera.main.nearClipPlane, wC.worldTopRight.z, 3);
	}
}
