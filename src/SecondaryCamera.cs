/*
 * Draws a second camera over the main camera's render target with its own lighting state and a
 * short shadow distance, then applies optional blur, vignette and chromatic aberration before
 * putting the frame on screen. Awake finds the parent and own cameras, and Start calls
 * CheckResources, which builds the three effect materials and turns the component off if a shader
 * is missing or unsupported. Each frame, OnPreCull swaps the lighting, copies the parent camera's
 * lens settings and lowers shadow distance. OnPreRender aims the camera at
 * MainCamera.mainRenderTarget. OnPostRender undoes the lighting and shadow changes, runs the
 * effect chain, blits to the screen and restores the main camera's saved pose and field of view.
 */
using UnityEngine;

public class SecondaryCamera : MonoBehaviour
{
	protected bool supportDX11;

	public Shader vignetteShader;

	public Shader separableBlurShader;

	public Shader chromAberrationShader;

	public Shader convertDepthShader;

	private Material m_VignetteMaterial;

	private Material m_SeparableBlurMaterial;

	private Material m_ChromAberrationMaterial;

	private Camera parentCamera;

	private Camera myCamera;

	public enum AberrationMode
	{
		Simple,
		Advanced
	}

	protected bool supportHDRTextures = true;

	protected bool isSupported = true;

	private float prevShadowDistance = 18f;

	/// <summary>
	/// Reuses m2Create when it already wraps a supported s. A null shader turns the component off,
	/// and an unsupported one calls NotSupported; both return null. Otherwise it builds a new
	/// material marked DontSave so it is not written into the scene.
	/// </summary>
	protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
	{
		if (!s)
		{
			Debug.Log("Missing shader in " + this.ToString());
			base.enabled = false;
			return null;
		}
		if (s.isSupported && m2Create && m2Create.shader == s)
		{
			return m2Create;
		}
		if (!s.isSupported)
		{
			this.NotSupported();
			Debug.Log(string.Concat(new string[]
			{
				"The shader ",
				s.ToString(),
				" on effect ",
				this.ToString(),
				" is not supported on this platform!"
			}));
			return null;
		}
		m2Create = new Material(s);
		m2Create.hideFlags = HideFlags.DontSave;
		if (m2Create)
		{
			return m2Create;
		}
		return null;
	}

	/// <summary>
	/// Same reuse rule as CheckShaderAndCreateMaterial, but a missing or unsupported shader only
	/// returns null and leaves the component enabled and isSupported unchanged.
	/// </summary>
	protected Material CreateMaterial(Shader s, Material m2Create)
	{
		if (!s)
		{
			Debug.Log("Missing shader in " + this.ToString());
			return null;
		}
		if (m2Create && m2Create.shader == s && s.isSupported)
		{
			return m2Create;
		}
		if (!s.isSupported)
		{
			return null;
		}
		m2Create = new Material(s);
		m2Create.hideFlags = HideFlags.DontSave;
		if (m2Create)
		{
			return m2Create;
		}
		return null;
	}

	/// <summary>
	/// Clears the flag that NotSupported sets, each time the component is enabled.
	/// </summary>
	private void OnEnable()
	{
		this.isSupported = true;
	}

	protected bool CheckSupport()
	{
		return this.CheckSupport(false);
	}

	protected void Start()
	{
		this.CheckResources();
	}

	/// <summary>
	/// Caches HDR support (ARGBHalf render textures) and DX11 support (shader level 50 or higher
	/// plus compute shaders) before testing. It fails without image effects or render textures.
	/// With needDepth it also needs the Depth format and ORs Depth into the camera's mode, which
	/// keeps any modes already requested.
	/// </summary>
	protected bool CheckSupport(bool needDepth)
	{
		this.isSupported = true;
		this.supportHDRTextures = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf);
		this.supportDX11 = (SystemInfo.graphicsShaderLevel >= 50 && SystemInfo.supportsComputeShaders);
		if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
		{
			this.NotSupported();
			return false;
		}
		if (needDepth && !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
		{
			this.NotSupported();
			return false;
		}
		if (needDepth)
		{
			base.GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;
		}
		return true;
	}

	/// <summary>
	/// Runs the depth checks first, then also fails when HDR is requested but the cached ARGBHalf
	/// test was false.
	/// </summary>
	protected bool CheckSupport(bool needDepth, bool needHdr)
	{
		if (!this.CheckSupport(needDepth))
		{
			return false;
		}
		if (needHdr && !this.supportHDRTextures)
		{
			this.NotSupported();
			return false;
		}
		return true;
	}

	public bool Dx11Support()
	{
		return this.supportDX11;
	}

	protected void ReportAutoDisable()
	{
		Debug.LogWarning("The image effect " + this.ToString() + " has been disabled as it's not supported on the current platform.");
	}

	private bool CheckShader(Shader s)
	{
		Debug.Log(string.Concat(new string[]
		{
			"The shader ",
			s.ToString(),
			" on effect ",
			this.ToString(),
			" is not part of the Unity 3.2+ effects suite anymore. For best performance and quality, please ensure you are using the latest Standard Assets Image Effects (Pro only) package."
		}));
		if (!s.isSupported)
		{
			this.NotSupported();
			return false;
		}
		return false;
	}

	/// <summary>
	/// Disabling the behaviour stops Unity calling its camera callbacks, so no effect pass runs
	/// with null materials.
	/// </summary>
	protected void NotSupported()
	{
		base.enabled = false;
		this.isSupported = false;
	}

	/// <summary>
	/// The result of CheckSupport is not used here. Failures show up through isSupported, which
	/// each material call may also clear, and the warning is logged once after all three materials
	/// are tried.
	/// </summary>
	public bool CheckResources()
	{
		this.CheckSupport(false);
		this.m_VignetteMaterial = this.CheckShaderAndCreateMaterial(this.vignetteShader, this.m_VignetteMaterial);
		this.m_SeparableBlurMaterial = this.CheckShaderAndCreateMaterial(this.separableBlurShader, this.m_SeparableBlurMaterial);
		this.m_ChromAberrationMaterial = this.CheckShaderAndCreateMaterial(this.chromAberrationShader, this.m_ChromAberrationMaterial);
		if (!this.isSupported)
		{
			this.ReportAutoDisable();
		}
		return this.isSupported;
	}

	/// <summary>
	/// GetComponentInParent starts from the parent transform, so the camera on this object is never
	/// picked. The object must have a parent.
	/// </summary>
	private void Awake()
	{
		this.parentCamera = base.transform.parent.GetComponentInParent<Camera>();
		this.myCamera = base.GetComponent<Camera>();
	}

	/// <summary>
	/// The main light's rotation is saved and put back around ApplyState, so switching lighting
	/// state leaves the light's direction unchanged. Shadow distance is saved before being forced
	/// to 3 so OnPostRender can restore it.
	/// </summary>
	private void OnPreCull()
	{
		if (LightingSettings.mainLight != null)
		{
			Quaternion rotation = LightingSettings.mainLight.transform.rotation;
			LightingSettings.Instance.postRenderedHudLighting.settings.ApplyState(true);
			LightingSettings.mainLight.transform.rotation = rotation;
			this.myCamera.fieldOfView = this.parentCamera.fieldOfView;
			this.myCamera.farClipPlane = this.parentCamera.farClipPlane;
			this.myCamera.nearClipPlane = this.parentCamera.nearClipPlane;
		}
		this.prevShadowDistance = QualitySettings.shadowDistance;
		QualitySettings.shadowDistance = 3f;
		MainCamera.s_Instance.UpdateAndCaptureSharingFrame();
	}

	/// <summary>
	/// Clearing only depth keeps the colour already in the main render target, so this camera draws
	/// over it. The target is set again each frame because OnPostRender detaches it.
	/// </summary>
	private void OnPreRender()
	{
		this.myCamera.clearFlags = CameraClearFlags.Depth;
		this.myCamera.targetTexture = MainCamera.mainRenderTarget;
	}

	private void OnPostRender()
	{
		if (LightingSettings.mainLight != null)
		{
			LightingSettings.Instance.m_currentState.ApplyState(true);
		}
		QualitySettings.shadowDistance = this.prevShadowDistance;
		// The texture is detached from the camera before being used as a blit source and
		// destination.
		RenderTexture targetTexture = this.myCamera.targetTexture;
		this.myCamera.targetTexture = null;
		if (targetTexture != null)
		{
			if (DebugOptions.PostProcessing)
			{
				LightingState.ScreenEffects screenEffects = LightingSettings.Instance.m_currentState.screenEffects;
				float blur = screenEffects.blur;
				float vignette = screenEffects.vignette;
				float chromaticAberration = screenEffects.chromaticAberration;
				float blurSpread = 2f;
				// Any nonzero blur or vignette, including negative values, enables that branch,
				// while chromatic aberration counts only when positive.
				bool blurOrVignette = Mathf.Abs(blur) > 0f || Mathf.Abs(vignette) > 0f;
				if (chromaticAberration > 0f || blurOrVignette)
				{
					int width = targetTexture.width;
					int height = targetTexture.height;
					// For 1920x1080 the aspect is 1.7778, so the scale is (1.7778,1,1,1). Lerping
					// halfway to one gives (1.3889,1,1,1), and doubling gives (2.7778,2,2,2). A
					// portrait 1080x1920 instead scales y by 1.7778.
					float aspect = 1f * width / (1f * height);
					Vector4 screenScale = Vector4.one;
					if (aspect > 1f)
					{
						screenScale.x *= aspect;
					}
					else
					{
						screenScale.y *= 1f / aspect;
					}
					screenScale = Vector4.Lerp(screenScale, Vector4.one, 0.5f);
					screenScale *= 2f;
					RenderTexture effectTexture = RenderTexture.GetTemporary(width, height, 0, targetTexture.format);
					RenderTexture blurTexture = null;
					if (blurOrVignette)
					{
						if (Mathf.Abs(blur) > 0f)
						{
							// The blur works at half resolution and is seeded through pass 0 of
							// the chromatic aberration material.
							blurTexture = RenderTexture.GetTemporary(width / 2, height / 2, 0, targetTexture.format);
							Graphics.Blit(targetTexture, blurTexture, this.m_ChromAberrationMaterial, 0);
							// Two rounds of a vertical then a horizontal pass. Each pass writes a
							// new temporary and releases its source, so only two blur textures
							// exist at once. 0.001953125 times blurSpread 2 gives a 0.00390625 UV
							// step. The horizontal step is divided by aspect (0.0022 at 16:9) so
							// both steps cover the same number of pixels.
							for (int i = 0; i < 2; i++)
							{
								this.m_SeparableBlurMaterial.SetVector("offsets", new Vector4(0f, blurSpread * 0.001953125f, 0f, 0f));
								RenderTexture verticalBlurTexture = RenderTexture.GetTemporary(width / 2, height / 2, 0, targetTexture.format);
								Graphics.Blit(blurTexture, verticalBlurTexture, this.m_SeparableBlurMaterial);
								RenderTexture.ReleaseTemporary(blurTexture);
								this.m_SeparableBlurMaterial.SetVector("offsets", new Vector4(blurSpread * 0.001953125f / aspect, 0f, 0f, 0f));
								blurTexture = RenderTexture.GetTemporary(width / 2, height / 2, 0, targetTexture.format);
								Graphics.Blit(verticalBlurTexture, blurTexture, this.m_SeparableBlurMaterial);
								RenderTexture.ReleaseTemporary(verticalBlurTexture);
							}
						}
						// Maps 0..1 onto 0..infinity: 0 gives 0, 0.5 gives 1, 0.75 gives 3, and 1
						// divides by zero. _Blur uses the same mapping.
						this.m_VignetteMaterial.SetFloat("_Intensity", 1f / (1f - vignette) - 1f);
						this.m_VignetteMaterial.SetFloat("_Blur", 1f / (1f - blur) - 1f);
						this.m_VignetteMaterial.SetFloat("_VignetteRadius", screenEffects.vignetteRadius);
						// blurTexture is still null when blur is zero, so the shader gets no
						// blur texture in that case.
						this.m_VignetteMaterial.SetTexture("_VignetteTex", blurTexture);
						this.m_VignetteMaterial.SetVector("_ScreenScale", screenScale);
						Graphics.Blit(targetTexture, effectTexture, this.m_VignetteMaterial, 0);
					}
					else
					{
						// Without blur or vignette, the frame is still copied so the aberration
						// pass reads from a separate texture.
						Graphics.Blit(targetTexture, effectTexture);
					}
					this.m_ChromAberrationMaterial.SetVector("_ScreenScale", screenScale);
					this.m_ChromAberrationMaterial.SetFloat("_ChromaticAberration", chromaticAberration);
					// Clamp makes samples offset past the edge by the aberration read the edge
					// pixels.
					effectTexture.wrapMode = TextureWrapMode.Clamp;
					// Pass 1 writes the final result back into the camera's target.
					Graphics.Blit(effectTexture, targetTexture, this.m_ChromAberrationMaterial, 1);
					RenderTexture.ReleaseTemporary(effectTexture);
					RenderTexture.ReleaseTemporary(blurTexture);
				}
			}
			// Blitting to null draws the target to the screen, whether or not any effect ran.
			Graphics.Blit(targetTexture, (RenderTexture)null);
		}
		// Puts back the main camera state saved in cameraStateWas and resets the override to its
		// default.
		MainCamera.s_Instance.fovSetter.desiredXFieldOfView = MainCamera.cameraStateWas.fov;
		MainCamera.InstanceTransform.position = MainCamera.cameraStateWas.pos;
		MainCamera.InstanceTransform.rotation = MainCamera.cameraStateWas.rot;
		MainCamera.overrideCameraState = default(CameraState);
	}
}
