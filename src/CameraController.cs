using UnityEngine;
using System.Collections;
using System.Collections.Generic;
#if !UNITY_3_5
using UnityEngine.UI;
#endif

public class CameraController : LittleMissBehaviour {
    private Bounds LEVEL_BOUNDS = new Bounds();

    private const float DEFAULT_SIZE = 3.5f;
    public static float MIN_SIZE = 1.5f;
    public static float MAX_SIZE = 8f;
    private const float PHONE_DEFAULT_SIZE_RATIO = 0.66f;
    public const float DEFAULT_BG_SIZE = 0.684f;

    private static float DEFAULT_ASPECT_RATIO = 0.75f;

    //SmartCam
    public const float MAX_SMARTCAM_SIZE = 8f;
    public const float MAX_SMARTCAM_SIZE_PHONE = 6f;
    public const float DEFAULT_Z = -10f;
    private const float RESTART_SMARTCAM_DELAY = 5f;
    private const float RESTART_SMARTCAM_DELAY_PHONE = 7f;
    private const float RESTART_SMARTCAM_MAX_DELAY = 10f;
    private const float RESTART_SMARTCAM_MAX_DELAY_PHONE = 15f;
    private const int NUM_TIMES_USED_MANUAL_CAM_BEFORE_DISABLE_SMARTCAM = 10;
    private const float NARROW_ASPECT_RATIO = 0.6f;
    private const int NUM_FRAMES_TO_AVG_BOUNDS = 30;

    private float BOUNDS_BUFFER_BOTTOM_WIN = 2f;
    private float BOUNDS_BUFFER_TOP_WIN = 1.3f;

    public float BOUNDS_BUFFER_LEFT = 0.8f;
    public float BOUNDS_BUFFER_RIGHT = 0.8f;
    public float BOUNDS_BUFFER_BOTTOM = 0.7f;
    public float BOUNDS_BUFFER_TOP = 0.8f;

    public bool doCameraOffsetOnAndroid = true;

    [HideInInspector]
    [Range(0, 10f)]
    public float lookAheadTime = 2;

    private const float SMART_CAM_START_SMOOTHING_FACTOR = 5f;
    private const float SMART_CAM_START_SMOOTHING_FACTOR_DOUBLETAP = 2f;

    public SimpleLineRenderer lineRenderer;
    public bool allowCamPanBelowStart;

    [Range(0, 10)]
    [HideInInspector]
    public float blendFactorBetweenOldAndNewTargetBounds = 1.5f;

    [Range(-2, 2)]
    [HideInInspector]
    public float maxShrinkPerSec;

    //Overrides
    public float defaultMinSizeOverride = -1f;
    public float maxSmartCamSizeOverridePhone = -1f;

    //Non-preview variables
    private float defaultSize;
    private float startSize = -1f;

    private Vector3 dragStartPos;
    private Vector3 cameraDragStartPos;
    private Vector3 defaultPos;

    private bool isPanning = false;
    private bool smartCamActive = true;

    private float lastSize;
    private Vector3 moveVelocity = Vector3.zero;
    private float zoomVelocity = 0;
    private bool manualZooming = false;

    private CameraStart cameraStart;
    private CameraEnd cameraEnd;
    private CameraOriginOverride camOriginOverride;

    private Bounds prevTotalTreeBounds = new Bounds();

    private bool isInPreview = false;

    [HideInInspector]
    public List<CameraFocusPoint> cameraFocusPoints;
    private static bool debug = false;

    [HideInInspector]
    public int timesUsedManualCamThisLevel = 0;
    private float restartSmartCamTimer;

    private bool allowZoomingOnly = false;

    /*** SMART CAM STUFF ***/

    private List<Bounds> targetBoundsRingBuffer = new List<Bounds>(NUM_FRAMES_TO_AVG_BOUNDS);
    private Bounds prevTargetBounds = new Bounds();

    private float smartCamStartSmoothingFactor = SMART_CAM_START_SMOOTHING_FACTOR;
    /***********************/

    void Awake() {
        SetInitialSize();

        //Initialize ghetto-line
        this.lineRenderer.enabled = false;
    }

	// Use this for initialization
	void Start () {
        //Work out the size of the bounding box based on whether this is a Ground level or not
        if (LevelState.Instance.isGround) {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15, LevelState.Instance.groundPosY - 4, 0), new Vector3(15f, 25f, 0));
        }
        else if (Application.loadedLevelName == "CivEnding") {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15, -10, 0), new Vector3(15f, 40f, 0));
        }
        else {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15, -10, 0), new Vector3(15f, 25f, 0));
        }

        defaultPos = transform.position; defaultPos.z = DEFAULT_Z;
        cameraStart = GetCameraStart();
        cameraEnd = FindObjectOfType<CameraEnd>();
        camOriginOverride = FindObjectOfType<CameraOriginOverride>();

        if (camOriginOverride != null) {
            if (!camOriginOverride.iPhoneOnly || (camOriginOverride.iPhoneOnly && Util.IsPhone())) {
                defaultPos = new Vector3(camOriginOverride.transform.position.x, camOriginOverride.transform.position.y, DEFAULT_Z);
            }
        }

        if (!GameState.Instance.IsWidescreen() && doCameraOffsetOnAndroid) {
            defaultPos.y -= 0.5f;
            camera.transform.position = defaultPos;
        }

        //Work out if the camera starts in preview mode or not
        if (!GameState.isRestart && cameraStart != null) {
            startSize = (cameraStart.transform.localScale.x / 2.7f) * GetDefaultSize();
            StartCoroutine(CamIntro(cameraStart.transform.position, startSize));
        }
        else if (startSize != -1f) {
            float duration = 4f;
            camera.orthographicSize = startSize;

            ZoomCameraOverTime(defaultSize, duration);
        }
        else if (camOriginOverride != null && !camOriginOverride.iPhoneOnly) {
            camera.transform.position = defaultPos;
        }

        if (!CanStartSmartCam()) {
            StopSmartCam();
        }
	}

    CameraStart GetCameraStart() {
        CameraStart[] camStarts = FindObjectsOfType<CameraStart>();

        if (camStarts.Length == 0) {
            return null;
        }

        if (GameState.Instance.HasFinishedGame()) {
            foreach (CameraStart camStart in camStarts) {
                if (camStart is CameraStart_GameFinished) {
                    if (GameState.Instance.HasFinishedGame()) {
                        return camStart;
                    }
                }
            }
        }
        foreach (CameraStart camStart in camStarts) {
            if (!(camStart is CameraStart_GameFinished)) {
                return camStart;
            }
        }

        return null;
    }

    void SetInitialSize() {
        if (IsNarrowAspectRatio()) {
            if (LevelState.Instance.allowAspectRatioResizePermanent) {
                Camera.main.orthographicSize = Camera.main.orthographicSize * DEFAULT_ASPECT_RATIO / GetAspectRatio();
                lastSize = Camera.main.orthographicSize;
                UpdateSize();
            }
            if (LevelState.Instance.allowAspectRatioResizePreview) {
                startSize = Camera.main.orthographicSize * DEFAULT_ASPECT_RATIO / GetAspectRatio();
            }
        }

        defaultSize = camera.orthographicSize;
    }

    public void SetDefaults(float size, Vector3 _defaultPos) {
        defaultSize = size;
        defaultPos = _defaultPos;
        defaultPos.z = DEFAULT_Z;
    }

    IEnumerator CamIntro(Vector3 startPos, float _startSize) {
        isInPreview = true;
        allowZoomingOnly = true;

        StopSmartCam();

        transform.position = new Vector3(startPos.x, startPos.y, DEFAULT_Z);
        camera.orthographicSize = _startSize;

        if (cameraStart.holdTime > 0) {
            yield return new WaitForSeconds(cameraStart.holdTime);
        }

        float time = (cameraStart.transitionTimeOverride > 0) ? cameraStart.transitionTimeOverride : Mathf.Lerp(2f, 4f, Mathf.InverseLerp(1.5f, 10f, Vector2.Distance(defaultPos, startPos)));

        
        float zoomTime = (cameraStart.zoomTimeOverride > 0) ? cameraStart.zoomTimeOverride : time * 1.66f;

       ZoomCameraOverTime(defaultSize, zoomTime);
       iTween.MoveTo(gameObject, iTween.Hash("position", defaultPos, "time", time, "easetype", iTween.EaseType.easeInOutSine));
        yield return new WaitForSeconds(time);

        allowZoomingOnly = false;
        isInPreview = false;
    }

    public void CamOutro() {
        if (cameraEnd != null) {
            if (!GameState.Instance.HasFinishedGame() || !GameState.showConstellation) {
                float endSize = (cameraEnd.transform.localScale.x / 2.7f) * GetDefaultSize();
                StartCoroutine(CamOutro_Internal(cameraEnd.transform.position, endSize));
                return;
            }
        }
        StartCoroutine(DefaultCamOutro());
    }

    IEnumerator DefaultCamOutro() {
        if (!smartCamActive) {
            StartSmartCam(true);
        }
        bool defaultVal = LevelState.Instance.allowManualPanZoom;
        LevelState.Instance.allowManualPanZoom = false;

        yield return new WaitForSeconds(2f);

        LevelState.Instance.allowManualPanZoom = defaultVal;

        allowZoomingOnly = true;
        yield return new WaitForSeconds(2f);
        allowZoomingOnly = false;
    }

    IEnumerator CamOutro_Internal(Vector3 endPos, float endSize) {
        isInPreview = true;

        StopSmartCam();

        endPos = new Vector3(endPos.x, endPos.y, DEFAULT_Z);

        bool defaultVal = LevelState.Instance.allowManualPanZoom;

        LevelState.Instance.allowManualPanZoom = false;

        float time = (cameraEnd.transitionTimeOverride > 0) ? cameraEnd.transitionTimeOverride : Mathf.Lerp(3f, 6f, Mathf.InverseLerp(1.5f, 10f, Vector2.Distance(defaultPos, endPos)));

        float zoomTime = (cameraEnd.zoomTimeOverride > 0) ? cameraEnd.zoomTimeOverride : time * 1.75f;

        ZoomCameraOverTime(endSize, zoomTime);
        iTween.MoveTo(gameObject, iTween.Hash("position", endPos, "time", time, "easetype", iTween.EaseType.easeInOutSine));
        yield return new WaitForSeconds(time * 0.25f);

        LevelState.Instance.allowManualPanZoom = defaultVal;

        allowZoomingOnly = true;

        yield return new WaitForSeconds(time * 0.5f);
        allowZoomingOnly = false;

        yield return new WaitForSeconds(time * 0.25f);
        isInPreview = false;
    }

    public bool CanPanZoom() {
        if (!LevelState.Instance.allowManualPanZoom || LevelState.Instance.isCutscene || (LevelState.Instance.IsFinishingLevel() && !GameGUI.Instance.cameraMode)) {
            return false;
        }

        return true;
    }


    public void StartPanning(Vector3 startPos) {
        if (allowZoomingOnly) return;

        dragStartPos = startPos;
        cameraDragStartPos = transform.position;
        isPanning = true;

        UsedManualCam();
    }

    public void UpdatePanning(Vector3 currPos) {
        if (allowZoomingOnly) return;
        if (!isPanning) return;

        if (smartCamActive) StopSmartCam();

        LeanTween.cancel(gameObject); iTween.Stop(gameObject);    //If there is still zooming going on cancel it
        Vector3 dragDelta = (currPos - dragStartPos) / Screen.width;
        Vector3 moveDelta = dragDelta * 768f * Mathf.Lerp(0.1f, 0.3f, camera.orthographicSize / GetDefaultSize());
        moveDelta *= 33f / 1000f;

        camera.transform.position = cameraDragStartPos - moveDelta;
    }

    public void StopPanning() {
        isPanning = false;
    }

    public void ManualZoomCamera(Vector3 zoomTowards, float amount) {
        if (amount > 0 && Camera.main.orthographicSize <= MIN_SIZE) {
            return;
        }

        StopSmartCam();
        iTween.StopByName(gameObject, "camZoomTween");

        manualZooming = true;

        float maxSize = (GameState.Instance.IsFirstLevel()) ? 3f : MAX_SIZE;
        if (Camera.main.orthographicSize > maxSize) {   //If the camera zoom level is greater than the maxSize (which sometimes happens as a result of doing the origin pan
                                                        //then allow the player to continue pinching if they are intending to zoom out further.
            maxSize = Camera.main.orthographicSize;
        }
        Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - amount, MIN_SIZE, maxSize);
    }

    Vector3 ClampCameraPosToLevelBounds(Vector3 pos) {
        pos.x = Mathf.Clamp(pos.x, LEVEL_BOUNDS.min.x + Util.Extents(camera).x, LEVEL_BOUNDS.max.x - Util.Extents(camera).x);
        pos.y = Mathf.Clamp(pos.y, LEVEL_BOUNDS.min.y + Util.Extents(camera).y, LEVEL_BOUNDS.max.y - Util.Extents(camera).y);

        return pos;
    }

    public void UsedManualCam() {
        if (timesUsedManualCamThisLevel == 0) {
            GameState.numTimesUsedManualCam++;
        }
        timesUsedManualCamThisLevel++;
    }

    void Update() {
        if (!CanPanZoom()) {
            isPanning = false;
            return;
        }

        if (manualZooming || isPanning) {
            camera.transform.position = ClampCameraPosToLevelBounds(camera.transform.position);
        }
    }

    void LateUpdate() {
        if (smartCamActive) {
            UpdateSmartCamera();
        }
        UpdateSize();

        if (manualZooming || isPanning) {
            manualZooming = false;
            restartSmartCamTimer = GetRestartSmartCamTimer();
            
            if (LevelState.Instance.isTrailer) {
                restartSmartCamTimer = 0.5f;
            }
        }
        else if (!smartCamActive) {
            if (CanStartSmartCam(false)) {
                restartSmartCamTimer -= Time.deltaTime;
                if (restartSmartCamTimer <= 0) {
                    restartSmartCamTimer = 0f;
                    StartSmartCam();
                }
            }
        }
    }

    private float GetRestartSmartCamTimer() {
        float timeInterp = (timesUsedManualCamThisLevel - 3) / 7f;
        if (Util.IsPhone()) {
            return Mathf.Lerp(RESTART_SMARTCAM_DELAY_PHONE, RESTART_SMARTCAM_MAX_DELAY_PHONE, timeInterp);
        }
        return Mathf.Lerp(RESTART_SMARTCAM_DELAY, RESTART_SMARTCAM_MAX_DELAY, timeInterp);
    }

    public void ResetTimesUsedManualCam(float ratio = 0.33f) {
        if (timesUsedManualCamThisLevel == 0) {
            return;
        }

        timesUsedManualCamThisLevel = (int)(ratio * timesUsedManualCamThisLevel);
    }

    private void UpdateSmartCamera() {
        float blendRate;

        if (LevelState.Instance.lostLevel) {
            float distFromNormalToDefault = Vector2.Distance(camera.transform.position, defaultPos);
            blendRate = Mathf.Lerp(2f, 3f, distFromNormalToDefault/15f);
            camera.transform.position = Vector3.SmoothDamp(camera.transform.position, defaultPos, ref moveVelocity, blendRate);

            float sizeDiff = Mathf.Abs(camera.orthographicSize - defaultSize);
            float lostZoomRate = Mathf.Lerp(2f, 1f, sizeDiff/3f);   // 3f might as well be max size difference
            camera.orthographicSize = Mathf.SmoothDamp(camera.orthographicSize, defaultSize, ref zoomVelocity, lostZoomRate);
            return;
        }

        float smoothingVelocity = 0f;
        smartCamStartSmoothingFactor = Mathf.SmoothDamp(smartCamStartSmoothingFactor, 1f, ref smoothingVelocity, 0.25f);

        Bounds currTotalTreeBounds = GameState.Instance.GetTotalTreeBounds();    //Get the tree bounds from the GameState

        float deltaTime = Time.deltaTime;

        if (currTotalTreeBounds.size == Vector3.zero || deltaTime == 0) 
            return;

        Bounds cameraTargetBounds = GetTargetCameraBounds(currTotalTreeBounds);

        prevTotalTreeBounds = currTotalTreeBounds;

        if (debug) {
            Util.DrawRect(currTotalTreeBounds, Color.blue, 0f);
            Util.DrawDiamond(currTotalTreeBounds.center, 0.05f, Color.blue, 0f);
            Util.DrawRect(cameraTargetBounds, Color.red, 0f);
            Util.DrawDiamond(cameraTargetBounds.center, 0.05f, Color.red, 0f);
        }

        Vector3 cameraTargetMin = Camera.main.WorldToViewportPoint(cameraTargetBounds.min);
        Vector3 cameraTargetMax = Camera.main.WorldToViewportPoint(cameraTargetBounds.max);

        Vector3 targetPos = new Vector3(cameraTargetBounds.center.x, cameraTargetBounds.center.y, camera.transform.position.z);
        float blendRatio = 2 * smartCamStartSmoothingFactor;

        float maxDistOffScreen = Mathf.Max(Mathf.Max(-cameraTargetMin.x, -cameraTargetMin.y), Mathf.Max(cameraTargetMax.x - 1, cameraTargetMax.y - 1));
        float distOffScreenInterp = Mathf.InverseLerp(0, 0.3f, maxDistOffScreen);
        blendRate = Mathf.Lerp(10f, blendRatio, distOffScreenInterp);
        if (LevelState.Instance.HasWonLevel()) {
            blendRate *= 1.5f;
        }

        if (!allowCamPanBelowStart) {
            targetPos.y = Mathf.Max(targetPos.y, defaultPos.y);
        }

        camera.transform.position = Vector3.SmoothDamp(camera.transform.position, targetPos, ref moveVelocity, blendRate);

        float cameraRatioDistFromEdge = Mathf.Max(cameraTargetMax.x - cameraTargetMin.x, cameraTargetMax.y - cameraTargetMin.y);
        float targetZoom = camera.orthographicSize * cameraRatioDistFromEdge;

        float zoomBlendRatio = 1.85f * smartCamStartSmoothingFactor;
        float zoomRate = Mathf.Lerp(7f, zoomBlendRatio, distOffScreenInterp);
        float maxSmartCamSize = GetMaxSmartCamSize();
        if (LevelState.Instance.HasWonLevel()) {
            zoomRate *= 1.5f;       //Make sure the camera revolves quicker when the level has been won
        }

        float smoothZoom = Mathf.SmoothDamp(camera.orthographicSize, targetZoom, ref zoomVelocity, zoomRate);

        float defaultMinSize = defaultSize;
        if (defaultMinSizeOverride >= 0) {
            defaultMinSize = defaultMinSizeOverride;
        }
        else if (GameState.Instance.chapterIndex == 0) {
            defaultMinSize = 2.5f;
        }

        if (IsNarrowAspectRatio()) {
            defaultMinSize *= LevelState.Instance.allowAspectRatioResizePermanent ? 0.6f : 0.8f;
        }

        if (camera.orthographicSize < defaultMinSize) {
            smoothZoom = Mathf.SmoothDamp(camera.orthographicSize, defaultMinSize, ref zoomVelocity, zoomRate);

            camera.orthographicSize = Mathf.Clamp(smoothZoom, MIN_SIZE, maxSmartCamSize);
        }
        else if (camera.orthographicSize > maxSmartCamSize) {
            camera.orthographicSize = smoothZoom;
        }
        else {
            camera.orthographicSize = Mathf.Clamp(smoothZoom, defaultMinSize, maxSmartCamSize);
        }
    }

    private void UpdateSize() {
        lastSize = camera.orthographicSize;

        LevelState.Instance.UpdateBackgroundSize();
    }

    public void ZoomCameraTowardsOverTime(Vector3 zoomTowards, float size, float time, bool restartSmartCam = false) {
        zoomTowards.z = DEFAULT_Z;
        StopSmartCam();
        LeanTween.move(gameObject, zoomTowards, time).setEase(LeanTweenType.easeInOutSine);
        ZoomCameraOverTime(size, time);

        if (restartSmartCam) {
            restartSmartCamTimer = time;
        }
    }

    public void ZoomCameraOverTime(float size, float time) {
        iTween.ValueTo(gameObject, iTween.Hash("name", "camZoomTween", "time", time, "from", Camera.main.orthographicSize, "to", size, "easetype", iTween.EaseType.easeInOutSine,
            "onupdate", "TweenCameraSize", "onupdatetarget", gameObject));
    }

    public static void FadeOutCamera(float fadeTime) {
        iTween.CameraFadeAdd();
        iTween.CameraFadeTo(iTween.Hash("amount", 1f, "time", fadeTime, "easeType", iTween.EaseType.easeInSine));
    }

    public static void FadeInCamera(float fadeTime) {
        iTween.CameraFadeAdd();
        iTween.CameraFadeFrom(iTween.Hash("amount", 1f, "time", fadeTime, "easeType", iTween.EaseType.easeOutSine));
    }

    private bool CanStartSmartCam(bool shouldRestartIfWonLevel = true) {
        if (!shouldRestartIfWonLevel && LevelState.Instance.HasWonLevel()) {
            return false;
        }
        else if (LevelState.Instance.isCutscene || !LevelState.Instance.allowSmartCam
            || isInPreview || LevelState.Instance.IsFinishingLevel()) {
            return false;
        }
        else if (GameState.Instance.IsLevelMainMenu()) {
            return false;
        }
        else if (timesUsedManualCamThisLevel >= NUM_TIMES_USED_MANUAL_CAM_BEFORE_DISABLE_SMARTCAM) {
            return false;
        }

        return true;
    }

    public void StartSmartCam(bool doubleTap = false) {
        if (doubleTap) {
            timesUsedManualCamThisLevel = 7;
        }

        if (!CanStartSmartCam(true)) {
            return;
        }

        this.smartCamStartSmoothingFactor = doubleTap ? SMART_CAM_START_SMOOTHING_FACTOR_DOUBLETAP : SMART_CAM_START_SMOOTHING_FACTOR;

        smartCamActive = true;
    }

    public void StopSmartCam() {
        smartCamActive = false;
    }

    private Bounds GetTargetCameraBounds(Bounds currBounds) {
        Bounds targetBounds = new Bounds();
        if (prevTotalTreeBounds.size == Vector3.zero) {
            return currBounds;
        }

        // don't use the "stale" bounds on the first frame
        if (prevTargetBounds.size == Vector3.zero || currBounds.size.magnitude < 0.2f) {
            prevTargetBounds = currBounds;
        }

        Vector3 transformationMin = new Vector3(currBounds.min.x - prevTotalTreeBounds.min.x, currBounds.min.y - prevTotalTreeBounds.min.y, 0f);
        Vector3 transformationMax = new Vector3(currBounds.max.x - prevTotalTreeBounds.max.x, currBounds.max.y - prevTotalTreeBounds.max.y, 0f);

        transformationMin = lookAheadTime * transformationMin / Time.deltaTime;
        transformationMax = lookAheadTime * transformationMax / Time.deltaTime;

        transformationMin = Vector3.Min(transformationMin, new Vector3(maxShrinkPerSec, maxShrinkPerSec));
        transformationMax = Vector3.Max(transformationMax, new Vector3(-maxShrinkPerSec, -maxShrinkPerSec));

        float BOUNDS_RATIO = 1f;

        float leftBufferRatio = BOUNDS_BUFFER_LEFT * BOUNDS_RATIO;
        float rightBufferRatio = BOUNDS_BUFFER_RIGHT * BOUNDS_RATIO;
        float bottomBufferRatio = BOUNDS_BUFFER_BOTTOM * BOUNDS_RATIO;
        float topBufferRatio = BOUNDS_BUFFER_TOP * BOUNDS_RATIO;

        if (LevelState.Instance.HasWonLevel()) {
            bottomBufferRatio = BOUNDS_BUFFER_BOTTOM_WIN;
            topBufferRatio = BOUNDS_BUFFER_TOP_WIN;
        }

        float blendFactor = Time.deltaTime * blendFactorBetweenOldAndNewTargetBounds;

        Vector3 targetBoundsMin = currBounds.min + transformationMin + new Vector3(-leftBufferRatio, -bottomBufferRatio);
        targetBoundsMin = blendFactor * targetBoundsMin + (1 - blendFactor) * prevTargetBounds.min;

        Vector3 targetBoundsMax = currBounds.max + transformationMax + new Vector3(rightBufferRatio, topBufferRatio);
        targetBoundsMax = blendFactor * targetBoundsMax + (1 - blendFactor) * prevTargetBounds.max;

        targetBounds.SetMinMax(targetBoundsMin, targetBoundsMax);

        prevTargetBounds = targetBounds;

        /*** AVERAGING ***/
        if (targetBoundsRingBuffer.Count < NUM_FRAMES_TO_AVG_BOUNDS) {
            targetBoundsRingBuffer.Add(targetBounds);
        }
        else {
            targetBoundsRingBuffer[Time.frameCount % NUM_FRAMES_TO_AVG_BOUNDS] = targetBounds;
        }

        Bounds average = GetAverageTargetBounds();

        return average;
    }

    Bounds GetAverageTargetBounds() {
        int numElements = targetBoundsRingBuffer.Count;

        float avgBoundsMinX = 0f;
        float avgBoundsMaxX = 0f;
        float avgBoundsMinY = 0f;
        float avgBoundsMaxY = 0f;
        for (int i = 0; i < numElements; i++) {
            avgBoundsMinX += targetBoundsRingBuffer[i].min.x;
            avgBoundsMaxX += targetBoundsRingBuffer[i].max.x;
            avgBoundsMinY += targetBoundsRingBuffer[i].min.y;
            avgBoundsMaxY += targetBoundsRingBuffer[i].max.y;
        }
        avgBoundsMinX /= numElements;
        avgBoundsMaxX /= numElements;
        avgBoundsMinY /= numElements;
        avgBoundsMaxY /= numElements;

        Bounds result = new Bounds();
        result.SetMinMax(new Vector3(avgBoundsMinX, avgBoundsMinY, 0), new Vector3(avgBoundsMaxX, avgBoundsMaxY, 0));
        return result;
    }

    public void ClearAllTargetBounds() {
        targetBoundsRingBuffer.Clear();
    }

    public static Vector3 GetSizeRatio() {
        Vector3 sizeRatio = new Vector3();
        sizeRatio.x = ((GetAspectRatio() / DEFAULT_ASPECT_RATIO) * Camera.main.orthographicSize) / (GetDefaultSize());
        sizeRatio.y = Camera.main.orthographicSize / (GetDefaultSize());
        sizeRatio.z = 0;

        return sizeRatio;
    }

    private void TweenCameraSize(float val) {
        Camera.main.orthographicSize = val;
    }

    public Bounds GetLevelBounds() {
        return LEVEL_BOUNDS;
    }

    public bool IsZoomedIn() {
        return camera.orthographicSize < 3f;
    }

    public void ToggleDebug() {
        debug = !debug;
    }

    public bool IsInPreview() {
        return isInPreview;
    }

    public static float GetDefaultSize() {
        return DEFAULT_SIZE;
    }

    public float GetMaxSmartCamSize() {
        float maxSmartCamSize = Util.IsPhone() ? MAX_SMARTCAM_SIZE_PHONE : MAX_SMARTCAM_SIZE;
        if (maxSmartCamSizeOverridePhone > 0) {
            maxSmartCamSize = maxSmartCamSizeOverridePhone;
        }

        if (LevelState.Instance.HasWonLevel()) {
            maxSmartCamSize = MAX_SIZE;
        }

        return maxSmartCamSize;
    }

    public void AddToSmartCamRestartTimer(float amt) {
        float maxTime = GetRestartSmartCamTimer();
        restartSmartCamTimer = Mathf.Min(restartSmartCamTimer + amt, maxTime);
    }

    public static bool IsNarrowAspectRatio() {
        return GetAspectRatio() <= NARROW_ASPECT_RATIO;
    }

    public static float GetAspectRatio() {
        return (float)Screen.width / (float)Screen.height;
    }
}
