/*
 * Drives the scene's backdrop by writing textures into the materials of the background, sky, cloud
 * and snow renderers and reading them back, and by swapping the environment animation clip.
 * Inspector-assigned defaults are returned through plain getters so callers can restore a standard
 * look. Weather start and stop calls shift two tuning values by amounts from the application
 * configuration, so each start must be paired with its matching stop to return them to their Awake
 * baseline of 1 and 0. This class starts animation playback only once the application reports that
 * initialization is complete.
 */
using UnityEngine;

public class EnvironmentManager : MonoBehaviour, IWeatherEventHandler {
	[SerializeField]
	private MeshRenderer m_backgroundMesh;

	[SerializeField]
	private MeshRenderer m_SkyMesh;

	[SerializeField]
	private MeshRenderer m_CloudMesh;

	[SerializeField]
	private MeshRenderer[] m_snowMeshs;

	[SerializeField]
	private GameObject m_defaultSign;

	[SerializeField]
	private GameObject m_defaultFinishLine;

	[SerializeField]
	private Texture m_defaultDayTexture;

	[SerializeField]
	private Texture m_defaultNightTexture;

	[SerializeField]
	private Texture m_defaultAlphaTexture;

	[SerializeField]
	private Texture m_defaultDayTextureSmall;

	[SerializeField]
	private Texture m_defaultNightTextureSmall;

	[SerializeField]
	private Texture m_defaultAlphaTextureSmall;

	[SerializeField]
	private AnimationClip m_defaultEnvironmentAnimation;

    /// <summary>
    /// Multiplier that starts at 1 and grows by the configured rain or snow curve amount while that
    /// weather is active; with rain and snow both on it holds 1 plus both amounts.
    /// </summary>
    public float WeatherCurveFactor { get; private set; }
    /// <summary>
    /// Extra input filter duration, starting at 0 and raised by the configured rain or snow amount
    /// for as long as that weather lasts.
    /// </summary>
    public float WeatherInputFilter { get; private set; }

	/// <summary>
	/// Filled by GetAnimation on its first call rather than in Awake.
	/// </summary>
	private Animation m_animation;

    private void Awake()
    {
        WeatherCurveFactor = 1;
        WeatherInputFilter = 0;
    }

	// Use this for initialization
	void Start () {
        // Playback is deferred to the application's initialization event; with no application
        // instance, this class never starts the animation.
        if (RRApplication.Instance != null) {
            RRApplication.Instance.onInitializationComplete += Initialize;
        }
	}

    private void Initialize() {
        GetComponent<Animation>().Play();
    }

	/// <summary>
	/// Empties the background, sun and cloud textures; SetAnimation ignores null, so the current
	/// clip stays, and snow is left untouched.
	/// </summary>
	internal void Clear(){
		SetBackground(null, null, null);
		SetSun(null);
		SetClouds(null);
		SetAnimation(null);

	}

	/// <summary>
	/// Writes into the shared material, so every renderer using that material changes as well. A
	/// null secondary texture makes the night slot reuse the main texture, so whenever a day image
	/// is given the shader also gets a night image.
	/// </summary>
	internal void SetBackground( Texture p_mainTex, Texture p_secondaryTex, Texture p_alphaTex ){
		m_backgroundMesh.sharedMaterial.SetTexture( "_DayTex", p_mainTex );
		m_backgroundMesh.sharedMaterial.SetTexture( "_AlphaTex", p_alphaTex );

		if(p_secondaryTex != null ){
			m_backgroundMesh.sharedMaterial.SetTexture( "_NightTex", p_secondaryTex );
		}else{
			m_backgroundMesh.sharedMaterial.SetTexture( "_NightTex", p_mainTex );
		}

	}

	public void SetSun( Texture p_texture ){
		m_SkyMesh.sharedMaterial.SetTexture( "_SunTex", p_texture );
	}

	public void SetClouds( Texture p_texture ){
		m_CloudMesh.sharedMaterial.SetTexture( "_CloudTex", p_texture );
	}

	/// <summary>
	/// Unlike the other setters this uses material, which gives each snow renderer its own material
	/// instance instead of editing a shared one.
	/// </summary>
	public void SetSnow( Texture p_texture ){
		for( int i = 0; i < m_snowMeshs.Length; i++ ){
			m_snowMeshs[ i ].material.SetTexture( "_MainTex", p_texture );
		}
	}

	internal Texture GetDayTexture(){
		return GetTexture("_DayTex");
	}

	/// <summary>
	/// Falls back to the day texture when no night texture is set; after SetBackground with a null
	/// secondary texture, both slots already hold the same texture.
	/// </summary>
	internal Texture GetNightTexture(){
		Texture nightTex = GetTexture("_NightTex");

		return nightTex != null ? nightTex : GetDayTexture();
	}

	internal Texture GetAlphaTexture(){
		return GetTexture("_AlphaTex");
	}

	internal Texture GetSunTexture(){
		return m_SkyMesh.sharedMaterial.GetTexture("_SunTex");
	}

	internal Texture GetCloudTexture(){
		return m_CloudMesh.sharedMaterial.GetTexture("_CloudTex");
	}

	private Texture GetTexture( string p_id ){
		return m_backgroundMesh.sharedMaterial.GetTexture( p_id );
	}

	/// <summary>
	/// Replaces the Animation component instead of editing it. Culling type, wrap mode, auto-play
	/// and physics settings are read first, then the component is destroyed at once. A new
	/// component gets the copied settings plus the given clip, which becomes its default and is
	/// played. A null clip, or an object without an Animation component, leaves everything
	/// unchanged.
	/// </summary>
	internal void SetAnimation( AnimationClip p_animation ) {
        if (p_animation == null) {
            return;
        }

		Animation anim = GetComponent<Animation>();
		
		if( GetComponent<Animation>() != null ){
			//Copia as propriedades da animação atual.
			AnimationCullingType type = anim.cullingType;
			WrapMode wrap = anim.wrapMode;
			bool playAutomatically = anim.playAutomatically;
			bool animatePhysics = anim.animatePhysics;
			
			
			DestroyAnimationComponent();
			
			//Cria a animação com as propriedades copiadas.
			anim = CreateAnimationComponent(type, wrap, playAutomatically, animatePhysics);
		
			if( p_animation != null ){
				anim.AddClip( p_animation, p_animation.name );
				anim.clip = p_animation;
				anim.Play();
			}
		}
	}
	
	
	private void DestroyAnimationComponent(){
		
		
		if( GetComponent<Animation>() == null ) return;
		
		// DestroyImmediate removes the component at once, so the AddComponent that follows does
		// not run while the old Animation is still attached.
		DestroyImmediate(GetComponent<Animation>());
	}
	
	private Animation CreateAnimationComponent( AnimationCullingType p_type, WrapMode p_wrap, bool p_playAutomatically, bool p_animatePhysics ){
		Animation anim = gameObject.AddComponent<Animation>();
		anim.cullingType = p_type;
		anim.wrapMode= p_wrap;
		anim.playAutomatically = p_playAutomatically;
		anim.animatePhysics = p_animatePhysics;
		
		return anim;
	}

	/// <summary>
	/// Returns the default clip of the Animation component found on the first call.
	/// </summary>
	internal AnimationClip GetAnimation(){
		if( m_animation == null ){
			m_animation = GetComponent<Animation>();
		}
		
		return m_animation.clip;
	}

	public GameObject GetDefaultSign(){
		return m_defaultSign;
	}

	internal GameObject GetDefaultFinishLine(){
		return m_defaultFinishLine;
	}

	public Texture GetDefaultDayTexture(){
		return m_defaultDayTexture;
	}

	public Texture GetDefaultNightTexture(){
		return m_defaultNightTexture;
	}

	public Texture GetDefaultAlphaTexture(){
		return m_defaultAlphaTexture;
	}

	public AnimationClip GetDefaultEnvironmentAnimation(){
		return m_defaultEnvironmentAnimation;
	}

	public Texture GetDefaultDayTextureSmall(){
		return m_defaultDayTextureSmall;
	}

	public Texture GetDefaultNightTextureSmall(){
		return m_defaultNightTextureSmall;
	}

	public Texture GetDefaultAlphaTextureSmall(){
		return m_defaultAlphaTextureSmall;
	}

    /// <summary>
    /// Adds the configured rain amounts at once, and StopRain subtracts the same amounts, so two
    /// starts without a stop leave the values raised twice. For example, a rain curve amount of 0.5
    /// moves the factor from 1 to 1.5 and back.
    /// </summary>
    public void StartRain(float p_transitionDuration)
    {
        WeatherCurveFactor += RRApplication.Instance.Configuration.RainAdditionalCurveFactor;
        WeatherInputFilter += RRApplication.Instance.Configuration.InputFilterRainAdditionalDuration;
    }

    public void StopRain(float p_transitionDuration)
    {
        WeatherCurveFactor -= RRApplication.Instance.Configuration.RainAdditionalCurveFactor;
        WeatherInputFilter -= RRApplication.Instance.Configuration.InputFilterRainAdditionalDuration;
    }

    /// <summary>
    /// Follows the same pairing rule as rain, using the snow amounts; rain and snow stack because
    /// both add to the same values.
    /// </summary>
    public void StartSnow(float p_transitionDuration)
    {
        WeatherCurveFactor += RRApplication.Instance.Configuration.SnowAdditionalCurveFactor;
        WeatherInputFilter += RRApplication.Instance.Configuration.InputFilterSnowAdditionalDuration;
    }

    public void StopSnow(float p_transitionDuration)
    {
        WeatherCurveFactor -= RRApplication.Instance.Configuration.SnowAdditionalCurveFactor;
        WeatherInputFilter -= RRApplication.Instance.Configuration.InputFilterSnowAdditionalDuration;
    }
}
