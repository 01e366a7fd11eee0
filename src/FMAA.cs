/*
 * Anti-aliases a camera image with up to three chained passes, temporal, edge blur and FXAA, each
 * switched on by its own flag. OnPreRender records this frame's projection and view-projection
 * matrices in one of two slots and, when temporal is on, jitters the projection in alternating
 * diagonal directions. OnRenderImage blends the current image with the two previous frames'
 * history textures, runs the result through the optional blur and FXAA into temporary buffers, and
 * copies the last one to the output. frameID chooses the history slot (mod 3) and the matrix slot
 * (mod 2) and advances once per image, so the two callbacks must alternate.
 */
using UnityEngine;

public class FMAA : MonoBehaviour
{
	public bool						temporal							= false;
	public bool						temporalPerPixelOffset				= true;
	public bool						temporalMRTOptimization				= true;
	public bool						edgeBlur							= false;
	public bool						fxaa								= false;

	public Material					temporalMaterial					= null;
	public Material					temporalCopySourceMaterial			= null;
	public Material					edgeBlurMaterial					= null;
	public Material					fxaaMaterial						= null;

	struct CameraTransforms {
		public Matrix4x4 projTransform;
		public Matrix4x4 viewProjTransform;
	}
	
	const int						historyFramesCount					= 2;

	/// <summary>
	/// Ring of three history textures. Each frame writes one slot and reads the other two as the
	/// previous frames.
	/// </summary>
	RenderTexture[]					prevRT								= new RenderTexture[2+1];
	CameraTransforms[]				cameraTransforms					= new CameraTransforms[2];
	/// <summary>
	/// Starting at 10 keeps frameID - 2 positive, so the modulo indices never come out negative.
	/// </summary>
	int								frameID								= 10;

	//===================================================
	void Blit(Material material, int pass)
	//===================================================
	{
		// Draws a full-screen quad in 0..1 orthographic coordinates as a triangle strip, with
		// texture coordinates matching the corners, using the given material pass. The push and
		// pop restore the previous matrices.
		GL.PushMatrix();

		GL.LoadOrtho();
		material.SetPass(pass);
		GL.Begin(GL.TRIANGLE_STRIP);

		GL.TexCoord2(0, 1); GL.Vertex3(0, 1, 0.1f);
		GL.TexCoord2(1, 1); GL.Vertex3(1, 1, 0.1f);
		GL.TexCoord2(0, 0); GL.Vertex3(0, 0, 0.1f);
		GL.TexCoord2(1, 0); GL.Vertex3(1, 0, 0.1f);

		GL.End();
		GL.PopMatrix();
	}

	//===================================================
	void RecreatePrevRT(RenderTextureFormat renderTextureFormat, bool force=false)
	//===================================================
	{
		var cam						= GetComponent<Camera>();
		for (int i = 0; i < prevRT.Length; i++)
		{
			// Textures are rebuilt when missing or when the camera size changes; old ones are
			// released before being replaced.
			if (force || prevRT[i] == null || cam.pixelWidth != prevRT[i].width || cam.pixelHeight != prevRT[i].height)
			{
				if (prevRT[i] != null)
					prevRT[i].Release();
				// The history textures have no depth buffer and use the source image's format.
				prevRT[i]				= new RenderTexture(cam.pixelWidth, cam.pixelHeight, 0, renderTextureFormat);
			}
		}
	}

	//===================================================
	void AATemporal(bool useMRT, RenderBuffer depthBuffer, RenderTexture output, RenderTexture output_currFrameCopy, RenderTexture input_currFrame, RenderTexture input_prevFrame, RenderTexture input_prevFrame2, CameraTransforms cameraTransforms_currFrame, CameraTransforms cameraTransforms_prevFrame)
	//===================================================
	{
		// Undoes the current frame's view-projection and applies the previous frame's, which maps
		// a current pixel to where that point appeared one frame earlier.
		var reprojectTransform	= cameraTransforms_prevFrame.viewProjTransform * cameraTransforms_currFrame.viewProjTransform.inverse;

		if (useMRT)
		{
			temporalCopySourceMaterial.SetTexture("_MainTex", input_currFrame);
			temporalCopySourceMaterial.SetTexture("_PrevTex", input_prevFrame);
			temporalCopySourceMaterial.SetTexture("_PrevTex2", input_prevFrame2);
			temporalCopySourceMaterial.SetMatrix("_ReprojectTransform", reprojectTransform);
			// With MRT, one pass writes both the blended result and the copy of the current frame
			// into the history slot.
			Graphics.SetRenderTarget(new RenderBuffer[] { output.colorBuffer, output_currFrameCopy.colorBuffer }, depthBuffer);
			Blit(temporalCopySourceMaterial, 0);
		}
		else
		{
			temporalMaterial.SetTexture("_MainTex", input_currFrame);
			temporalMaterial.SetTexture("_PrevTex", input_prevFrame);
			temporalMaterial.SetTexture("_PrevTex2", input_prevFrame2);
			temporalMaterial.SetMatrix("_ReprojectTransform", reprojectTransform);
			Graphics.SetRenderTarget(output.colorBuffer, depthBuffer);
			Blit(temporalMaterial, 0);

			Graphics.Blit(input_currFrame, output_currFrameCopy); // without MRT, we just copy the uncompressed frame
		}
	}

	//===================================================
	void AAEdgeBlur(RenderTexture output, RenderTexture input)
	//===================================================
	{
		// The blur strength is fixed at 2 for every frame.
		edgeBlurMaterial.SetFloat("_Strength", 2f);
		Graphics.Blit(input, output, edgeBlurMaterial);
	}

	//===================================================
	void FXAA(RenderTexture output, RenderTexture input)
	//===================================================
	{
		Graphics.Blit(input, output, fxaaMaterial);
	}

	//===================================================
	void OnPreRender()
	//===================================================
	{
		// modify camera depth paramters to enable motion vectors / depth
		var cam						= GetComponent<Camera>();
		if (cam.allowMSAA) {
			// MSAA is switched off on the camera permanently, not just for this frame.
			cam.allowMSAA = false;
			Debug.LogWarning("Can't use TAA with MSAA. Turning MSAA off.");
		}
		// A depth texture is requested only when neither Depth nor DepthNormals is already
		// enabled, because either one already supplies depth.
		if ((cam.depthTextureMode & DepthTextureMode.Depth) != DepthTextureMode.Depth && (cam.depthTextureMode & DepthTextureMode.DepthNormals) != DepthTextureMode.DepthNormals)
			cam.depthTextureMode	|= DepthTextureMode.Depth;

		// Resetting first removes the previous frame's jitter, which was left on the camera, so
		// the recorded matrices are unjittered.
		cam.ResetProjectionMatrix();
		cameraTransforms[frameID % 2].projTransform = cam.projectionMatrix;
		cameraTransforms[frameID % 2].viewProjTransform = cam.projectionMatrix * cam.worldToCameraMatrix;

		var projTransform			= cam.projectionMatrix;

		// modify camera projection matrix for temporal anti-aliasing (jittering)
		if (temporal)
		{
			Vector2 offset;
			var currPixelDim		= new Vector2(1f / cam.pixelWidth, 1f / cam.pixelHeight);
			// For example, at 1920x1080 an even frame gets an offset of about (+0.00013, -0.00023)
			// and an odd frame gets the opposite, so consecutive frames sample diagonally opposite
			// positions.
			if (frameID % 2 == 0)
			{				
				offset				= new Vector2(0.25f * currPixelDim.x, -0.25f * currPixelDim.y);
			} else
			{
				offset				= new Vector2(-0.25f * currPixelDim.x, 0.25f * currPixelDim.y);
			}

			var translationMatrix	= new Matrix4x4();
			var translationVector	= new Vector3(offset.x, offset.y, 0);
			var scaling				= new Vector3(1 - offset.x, 1 - offset.y, 1);
			// With temporalPerPixelOffset the matrix also scales x and y by 1 minus the offset.
			// Otherwise it is a pure translation.
			translationMatrix.SetTRS(translationVector, Quaternion.identity, temporalPerPixelOffset ? scaling : Vector3.one);
			projTransform			= translationMatrix * cam.projectionMatrix; // translation matrix * projection matrix
		}

		// The jittered matrix stays on the camera until the next OnPreRender resets it.
		cam.projectionMatrix = projTransform;
		
	}

	//===================================================
	void OnRenderImage(RenderTexture src, RenderTexture dest)
	//===================================================
	{
		// History textures are rebuilt before use whenever the camera's pixel size no longer
		// matches them.
		RecreatePrevRT(src.format);

		// All three temporaries are requested every frame, whichever passes are on, and all are
		// released below.
		var tempBuffer0	= RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
		var tempBuffer1	= RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
		var tempBuffer2	= RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
		var input		= src;

		if (temporal)
		{
			// For example, at frameID 10 the current frame is written to slot 1 and slots 0 and 2
			// are read as the last two frames. The current matrices come from slot 0 and the
			// previous ones from slot 1.
			AATemporal(temporalMRTOptimization, src.depthBuffer, tempBuffer0, prevRT[frameID % 3], input, prevRT[(frameID - 1) % 3], prevRT[(frameID - 2) % 3], cameraTransforms[frameID % 2], cameraTransforms[(frameID - 1) % 2]);
			input		= tempBuffer0;
		}
		if (edgeBlur)
		{
			AAEdgeBlur(tempBuffer1, input);
			input		= tempBuffer1;
		}
		if (fxaa)
		{
			FXAA(tempBuffer2, input);
			input		= tempBuffer2;
		}

		// should always be last effect due to alpha channel write
		Graphics.Blit(input, dest);

		RenderTexture.ReleaseTemporary(tempBuffer0);
		RenderTexture.ReleaseTemporary(tempBuffer1);
		RenderTexture.ReleaseTemporary(tempBuffer2);

		// Advancing here makes the next OnPreRender write into the other matrix slot.
		frameID++;
	}
}
