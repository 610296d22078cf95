/*
 * Holds the tuning values for contour processing, metadata, drawing, brushes and paint sound as
 * Inspector-editable fields on a scene component reached through the singleton base. The attribute
 * asks for an active instance and no auto-creation, so when none is found Instance returns null
 * rather than a new object; its named properties bypass the constructor's reset of AutoCreate
 * outside play mode.
 */
using UnityEngine;
using Beldero.Utils;

[MonoBehaviourSingleton(OnlyActive = true, AutoCreate = false)]
/// <summary>
/// These settings apply to ContourDrawing
/// </summary>
public partial class ContourAnalyzisSettings : MonoBehaviourSingleton<ContourAnalyzisSettings>
{
	[Header("WEIRD_OPTIONS")] 
    public bool CanBuildDerivatvies;
    public bool GeneratePoints;
    /// <summary>
    /// Constants are not serialized or shown in the Inspector, so these three can only change in
    /// code.
    /// </summary>
    public const float SkinDistancePower = 4;
    public const int SkinSmoothingPasses = 10;
    public const float SkinSmoothingFactor = 0.5f;
    
    public bool GenerateMetadataViz = false;

	[Header("PROCESSING")]
	public string[] IgnoreTags = { "EXCLUDE_CONTOUR", "EditorOnly", "MainCamera", "GameController"};
	/// <summary>
	/// Zero selects no layers.
	/// </summary>
	public LayerMask IgnoreLayers = 0;
	public bool OverwriteMesh = true;
	public bool OverwriteTexMat = true;
	public bool OverwriteMetadata = true;

    public float DilationRadius = 64;

    public Material FrameMaterial;
    public Material DerivativeMaterial;
    public Material FillingAndDrawingMaterial;
    public Material DrawingZoneMaterial;

    public bool DebugTiles = false;

	[Header("CONTOURS")] 
	public float PixelsPerCm;
    /// <summary>
    /// Static fields are shared by all instances and not serialized, so they are neither saved with
    /// the scene nor shown in the Inspector.
    /// </summary>
    public static bool PerformanceMeasured = false;
    public static float MaxBakingPixels;
    
    public float DashMinSize = 75;
	public float DashScale = 0.0125f;
    public float DashFactor = 0.4f;
	public float DashContourRatio = -0.25f;
    
    
    [Header("METADATA")]
    
    public float MetadataDistancePoints = 100;
	
	public int FillingThinningPasses = 2;

	public int SkeletonMaxResolution = 64;
    public float SkeletonCapResolutionFactor = 4;
    public float SkeletonSizeToTextureSize = 0.5f;
    
    public bool GenerateDistanceFields = true;
    public float DistanceFieldDownsample = 1;
    public float DownsampleThreshold = 1;
    
    
    [Header("DRAWING")]
    
    public int TileSize = 128;
    public FilterMode PaintingFilterMode = FilterMode.Bilinear;
    public float SpatialResolution = 1;
    public float SpatialResolutionMin  = 2;
    public float SpatialResolutionMax  = 4;
    
    public float ZoneFadeDuration = 1;
    public float ZoneFadeDurationArrow = 1f;
    public float CameraRelaxationTime = 0.25f;

    public Vector4 CameraFitMargins = Vector4.zero;
    
    [Header("BRUSHES")]
    public bool MarkerIsEraser = false;
    public CanvasPainter.PaintModes PaintMode;
    /// <summary>
    /// Color.black converts implicitly to an opaque black Color32.
    /// </summary>
    public Color32 MarkerColor = Color.black;
    public float MarkerScale = 1f;
    public float MarkerTau = 0.1f;
    public float MarkerDistNoTau = 3.0f;
    public float MarkerTauPow = 1.0f;
    public float EraserScale = 3;
    public bool NonstopCompletenessCalculations = false;
    public float SufficientCompleteness = 0.95f;
    public float RequiredCompleteness = 0.5f;
    public float ResetCompletenessAt = 0.8f;
    public float DelayBeforeAccept = 1;
    public float CompletenessAlphaThreshold = 0.5f;
    public int MaxUndoSteps = -1;
    public bool BakeDistanceFields = true;
    public Vector4 BakeCutoffLevelOffset = Vector4.zero;
    
    [Header("PAINT_SOUND")]
    public float PaintSoundTau = 0.25f;
    public float PaintSoundScale = 1f;
    public float PaintSoundDecay = 0.5f;
    
    public int DrawableResolutionOverride = 0;
    public float SaveScale = 1;
    public bool SaveHalfDepth = false;
    public bool SaveDither = false;
    /// <summary>
    /// Keyframes are (time, value, inTangent, outTangent): this curve rises from 0 at time 0 to 2
    /// at time 2, starting with slope 1 and flattening to 0 at the end.
    /// </summary>
    public AnimationCurve PenPressureRadius = new AnimationCurve
    (
        new Keyframe( 0f, 0f, 0f, 1f ),
        new Keyframe( 2f, 2f, 1f, 0f )
    );
    public AnimationCurve PenPressureOpacity = new AnimationCurve
    (
        new Keyframe( 0f, 0f, 0f, 1f ),
        new Keyframe( 5f, 5f, 1f, 0f )
    );
    public AnimationCurve PenPressureInterval = new AnimationCurve
    (
        new Keyframe( 0f, 0f, 0f, 1f ),
        new Keyframe( 5f, 5f, 1f, 0f )
    );
    
    /// <summary>
    /// Falls from 1.5 at time 0 to 1 at time 1.
    /// </summary>
    public AnimationCurve PenAngleRadius = new AnimationCurve
    (
        new Keyframe( 0f, 1.5f, 0f, -0.5f ),
        new Keyframe( 1f, 1f, -0.5f, 0f )
    );
    public AnimationCurve PenAngleOpacity = new AnimationCurve
    (
        new Keyframe( 0f, 0.5f, 0f, 0.5f ),
        new Keyframe( 1f, 1f, 0.5f, 0f )
    );
    /// <summary>
    /// Both keys are 1 with flat tangents, so the curve is constant 1 between times 0 and 1.
    /// </summary>
    public AnimationCurve PenAngleInterval = new AnimationCurve
    (
        new Keyframe( 0f, 1f, 0f, 0.0f ),
        new Keyframe( 1f, 1f, 0, 0 )
    );
    
    public bool ForceRebuild = false;
    /// <summary>
    /// A shared static like PerformanceMeasured and MaxBakingPixels, so it is not stored per
    /// instance.
    /// </summary>
    public static float AutoSpatialResolution = 1;
}
