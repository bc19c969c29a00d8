using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// It runs in the editor so the CaptureImageNow toggle in the inspector can take a thumbnail
/// without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class Level : MonoBehaviour
{
    public static Level instance;

    [Header("Editor Create Thumbnail")]
    public bool CaptureImageNow;
    public Material CaptureImageLineMat;

    private iTweenPath[] _paths;
    private string _saveFolder = "/Scenes/Resources/";
    private Vector2 _imageSize = new Vector2(230, 300);
    private List<LineRenderer> _disableLineRenderers;
    private List<bool> _disableLineRenderersStates;
    private List<GameObject> _tempLineRenderers;

    public static string CaptureImageLineSortName = "Background";
    public static int CaptureImageLineSortIndex = 1;
    public static int CaptureImageLinePoints = 4;
    public static Vector2 CaptureImageLineSize = new Vector2(1.25f, 0.25f);
    public static Color CaptureImageLineStartColor = new Color(1,1,1,.5f);
    public static Color CaptureImageLineEndColor = new Color(1,1,1,0);
    
    [HideInInspector]
    public bool TakingImage;

    [Header("Level Settings")]
    public LevelSettings[] DifficultyLevelSettings;

    [HideInInspector]
    public List<Vortex> Vortexes;
    [HideInInspector]
    public List<Spawner> Spawners;
    
    // all spinners in the level
    [HideInInspector]
    public Spin[] Spinners;
    
    void Awake()
    {
        instance = this;
        
        // Code below runs in play mode only; in edit mode Awake just sets the instance.
        if (Application.isPlaying && enabled)
        {
            if (LevelManager.instance == null)
            {
                if (Application.isEditor)
                {
                    // The scene name must have a number after the first underscore; "Level_12"
                    // gives 12, while a name with no underscore throws.
                    string[] splitName = Application.loadedLevelName.Split(new string[] { "_" }, System.StringSplitOptions.RemoveEmptyEntries);
                    int current = int.Parse(splitName[1]);
                    CryptoPlayerPrefs.SetInt("EditorLoadLevel", current);
                }
                
                // A level opened on its own redirects to "_Game", and that scene loads the level
                // stored under EditorLoadLevel.
                Application.LoadLevel("_Game");
            }
            
            // create list of vortexes
            Vortexes = new List<Vortex>();
            
            // create list of spawners
            Spawners = new List<Spawner>();

            // get all spinners in world
            Spinners = FindObjectsOfType(typeof(Spin)) as Spin[];
        }
    }
    
    void Start()
    {
        if (Application.isPlaying && LevelManager.instance)
        {
            // Runs only in play mode, and not in a level opened on its own, whose redirect to
            // "_Game" takes effect at the end of the frame.
            LevelManager.instance.OnLevelIsLoaded();
        }
    }
    
    void OnEnable()
    {

    }
    
    void OnDisable()
    {
        // Lets a capture that was cut off start again when the object is enabled.
        TakingImage = false;
    }

    void Update()
    {
        // CaptureImageNow is cleared before capturing so one inspector click gives one image.
        if (CaptureImageNow && !TakingImage && Camera.main)
        {
            CaptureImageNow = false;
            TakingImage = true;
            TakeImage();
        }
    }

    private void SetupTakeImage()
    {
        // find all line renderers in level and make them invisible, for some reason some of them show up in final image
        _disableLineRenderers = new List<LineRenderer>(FindObjectsOfType(typeof(LineRenderer)) as LineRenderer[]);
        _disableLineRenderersStates = new List<bool>();
        for (int i = 0; i < _disableLineRenderers.Count; i++)
        {
            _disableLineRenderersStates.Add(_disableLineRenderers[i].enabled);
            _disableLineRenderers[i].enabled = false;
        }
        
        // add a smoothed path when taking scene shots, they usually have these but don't show preview at runtime
        _paths = FindObjectsOfType(typeof(iTweenPath)) as iTweenPath[];
        _tempLineRenderers = new List<GameObject>();
        GameObject newLine;
        Vector3[] points;
        LineRenderer line;
        int pos = 0;
        int totalLinePoints = 0;
        for (int i = 0; i < _paths.Length; i++)
        {
            points = _paths[i].nodes.ToArray();
            // One node is subtracted because each of the N-1 segments adds CaptureImageLinePoints
            // vertices. With 4 nodes and 4 points that is 12.
            totalLinePoints = (points.Length*CaptureImageLinePoints)-CaptureImageLinePoints; // total points without first node because each segment gets CaptureImageLinePoints points
            
            newLine = new GameObject();
            line = newLine.AddComponent(typeof(LineRenderer)) as LineRenderer;
            line.SetWidth(CaptureImageLineSize.x, CaptureImageLineSize.y);
            line.SetColors(CaptureImageLineStartColor, CaptureImageLineEndColor);
            line.material = CaptureImageLineMat;
            line.sortingLayerName = CaptureImageLineSortName;
            line.sortingOrder = CaptureImageLineSortIndex;
            line.SetVertexCount(totalLinePoints);
            pos = 0;
            _tempLineRenderers.Add(newLine);
            for (int k = 0; k < points.Length-1; k++)
            {
                // make CaptureImageLinePoints points to connect to node
                for (int j = 0; j < CaptureImageLinePoints; j++)
                {
                    // change point slightly each time
                    Vector3 newPoint = iTween.PointOnPath(points, (float)pos/(float)totalLinePoints);
                    // add to line renderer as node
                    line.SetPosition(pos, newPoint);
                    pos++;
                }
            }
        }
    }

    private void UndoTakeImage()
    {
        // show disabled line renderers again
        for (int i = 0; i < _disableLineRenderers.Count; i++)
        {
            _disableLineRenderers[i].enabled = _disableLineRenderersStates[i];
        }
        
        _disableLineRenderers.Clear();
        _disableLineRenderersStates.Clear();

        // remove created lines
        for (int i = 0; i < _tempLineRenderers.Count; i++)
        {
            // Destroy is not allowed in edit mode, so DestroyImmediate is used there.
            if (Application.isEditor && !Application.isPlaying)
            {
                DestroyImmediate(_tempLineRenderers[i]);
            }
            else
            {
                Destroy(_tempLineRenderers[i]);
            }
        }
        _tempLineRenderers.Clear();
    }

    private void TakeImage()
    {
        TakingImage = true;
        SetupTakeImage();
        
        // setup render texture to render scene to 
        RenderTexture r_tex = new RenderTexture((int)_imageSize.x, (int)_imageSize.y, 24);
        Camera.main.targetTexture = r_tex;
        Texture2D image_tex = new Texture2D((int)_imageSize.x, (int)_imageSize.y, TextureFormat.RGB24, false);

        // Regular camera is rendered to texture
        Camera.main.Render();
        // ReadPixels copies from RenderTexture.active, so that must be set after Render and before
        // the read.
        RenderTexture.active = r_tex;
        image_tex.ReadPixels(new Rect(0, 0, (int)_imageSize.x, (int)_imageSize.y), 0, 0);
        image_tex.Apply();
        Camera.main.targetTexture = null;
        RenderTexture.active = null;
        // Both the target and the active texture are unset before this, so neither is left
        // pointing at the freed texture.
        DestroyImmediate(r_tex);

        // get png info as bytes
        byte[] bytes = image_tex.EncodeToPNG();
        DestroyImmediate(image_tex);
        
        // scene name
        string levelName = Application.loadedLevelName;
        if (GameManager.instance)
        {
            // In the game scene the current level number names the file, matching the "Level_N"
            // scene names used above.
            levelName = "Level_"+GameManager.instance.CurrentLevel;
        }
        
        // build image path
        string imagePath = string.Format("{0}"+_saveFolder+"{1}.png", Application.dataPath, levelName);
        
        // write bytes to new image
        File.WriteAllBytes(imagePath, bytes);

        Debug.Log(string.Format("Saved level thumb to : {0}", imagePath));

        // Done before TakingImage is cleared, so all hidden lines and added lines are back to
        // normal when the next capture may start.
        UndoTakeImage();
        TakingImage = false;
    }
}
