/*
 * Builds a grid of jigsaw pieces cut from one picture and tracks whether they are assembled.
 * Generate gives each cell four side codes, with each shared edge complementary, and spawns a
 * prefab whose name holds those codes. Each piece gets a texture cropped from pic.
 * JPieceController reads the grid of Piece records through the static Instance. CheckFinish marks
 * the puzzle solved when every non-flat side links to its grid neighbour, and OnGUI then shows a
 * button that quits the application.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Piece
{
    public int x = -1;
    public int y = -1;

    public SideType top;
    public SideType right;
    public SideType bottom;
    public SideType left;

    public GameObject pieceObj;
    public Piece topConnect;
    public Piece rightConnect;
    public Piece bottomConnect;
    public Piece leftConnect;

    public override string ToString()
    {
        // Concatenates the four side codes as integers in top, right, bottom, left order. A corner
        // cell with right 1 and bottom 2 gives "0120", and Generate finds prefabs by this text.
        return "" + (int)top + (int)right + (int)bottom + (int)left;
    }

    /// <summary>
    /// Joins the codes of the four linked pieces with "-" in top, right, bottom, left order,
    /// writing "null" for a missing link, as in "null-2110-null-null".
    /// </summary>
    public string GetLinks()
    {
        string links = "";
        // top
        if (topConnect != null)
        {
            links += topConnect.ToString();
        }
        else
        {
            links += "null";
        }
        links += "-";
        // right
        if (rightConnect != null)
        {
            links += rightConnect.ToString();
        }
        else
        {
            links += "null";
        }
        links += "-";
        // bottom
        if (bottomConnect != null)
        {
            links += bottomConnect.ToString();
        }
        else
        {
            links += "null";
        }
        links += "-";
        // left
        if (leftConnect != null)
        {
            links += leftConnect.ToString();
        }
        else
        {
            links += "null";
        }
        return links;
    }
}

public class Jigsaw : MonoBehaviour
{
    public Transform[] jigsawPiecePrefabs;

    public int jigsawWidth = 6;
    public int jigsawHeight = 6;

    public Texture2D pic;

    /// <summary>
    /// Set in Awake. A newer Jigsaw destroys the game object of the previous one, so the latest
    /// instance wins.
    /// </summary>
    public static Jigsaw Instance { get; private set; }

    private Piece[,] pieces;
    public Piece[,] Pieces
    {
        get { return pieces; }
    }
    /// <summary>
    /// Spawned piece transforms grouped by row, used by MixPieces. Generate appends to this list
    /// without clearing it.
    /// </summary>
    private List<List<Transform>> pieceObjs = new List<List<Transform>>();

    bool solved = false;

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;
    }

    void OnGUI()
    {
        if (solved)
        {
            if (GUI.Button(new Rect(Screen.width * 0.5f - 100, Screen.height * 0.5f - 20, 200, 40), "Jigsaw solved!"))
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Linear scan of the whole grid that returns null when go belongs to no piece. Generate must
    /// have run first, since pieces is null before that.
    /// </summary>
    public Piece GetPieceByGameObject(GameObject go)
    {
        Piece[,] pieces = this.pieces;
        int length0 = pieces.GetUpperBound(0);
        int length1 = pieces.GetUpperBound(1);
        for (int y = pieces.GetLowerBound(0); y <= length0; y++)
        {
            for (int x = pieces.GetLowerBound(1); x <= length1; x++)
            {
                Piece piece = pieces[y, x];
                if (piece.pieceObj == go)
                {
                    return piece;
                }
            }
        }
        return null;
    }

    public void CheckFinish()
    {
        // finish starts true and only ever turns false. Each break ends the scan of the current
        // row only.
        bool finish = true;
        for (int y = 0; y < jigsawHeight; y++)
        {
            for (int x = 0; x < jigsawWidth; x++)
            {
                if (pieces[y, x].top != SideType.FLAT)
                {
                    if (pieces[y, x].topConnect == null || pieces[y, x].topConnect != pieces[y - 1, x])
                    {
                        finish = false;
                        break;
                    }
                }

                if (pieces[y, x].right != SideType.FLAT)
                {
                    if (pieces[y, x].rightConnect == null || pieces[y, x].rightConnect != pieces[y, x + 1])
                    {
                        finish = false;
                        break;
                    }
                }

                if (pieces[y, x].bottom != SideType.FLAT)
                {
                    if (pieces[y, x].bottomConnect == null || pieces[y, x].bottomConnect != pieces[y + 1, x])
                    {
                        finish = false;
                        break;
                    }
                }

                if (pieces[y, x].left != SideType.FLAT)
                {
                    if (pieces[y, x].leftConnect == null || pieces[y, x].leftConnect != pieces[y, x - 1])
                    {
                        finish = false;
                        break;
                    }
                }
            }
        }
        solved = finish;
    }

    public void Generate()
    {
        // Cells are filled row by row, left to right, so the left and upper neighbours already
        // exist when a cell copies their facing side.
        pieces = new Piece[jigsawHeight, jigsawWidth];
        for (int y = 0; y < jigsawHeight; y++)
        {
            List<Transform> row = new List<Transform>();
            for (int x = 0; x < jigsawWidth; x++)
            {
                pieces[y, x] = new Piece();

                // Inner sides pair up. Random.Range(1, 3) on ints returns 1 or 2, and the
                // neighbour's matching side is 3 minus that, so a right side of 1 makes the next
                // cell's left side 2. Border sides keep the enum's default value 0.
                if (x > 0)
                    pieces[y, x].left = (SideType)(3 - (int)pieces[y, x - 1].right);
                if (x < jigsawWidth - 1)
                    pieces[y, x].right = (SideType)Random.Range(1, 3);
                if (y > 0)
                    pieces[y, x].top = (SideType)(3 - (int)pieces[y - 1, x].bottom);
                if (y < jigsawHeight - 1)
                    pieces[y, x].bottom = (SideType)Random.Range(1, 3);

                foreach (Transform item in jigsawPiecePrefabs)
                {
                    // Every prefab whose name contains the four-digit code is instantiated, and
                    // pieceObj keeps the last one.
                    if (item.name.Contains(pieces[y, x].ToString()))
                    {
                        // Cells sit one local unit apart and are centred in x: with width 6,
                        // columns run from -2.5 to 2.5. Rows go toward negative z, starting at 1.5
                        // - height/2, which is -1.5 for height 6.
                        float xPos = -jigsawWidth / 2f + x + 0.5f;
                        float yPos = -jigsawHeight / 2f - y + 1.5f;
                        Transform piece =
                            Instantiate(item, transform);
                        piece.localPosition = new Vector3(xPos, 0, yPos);
                        piece.localEulerAngles = Vector3.zero;
                        piece.localScale = Vector3.one / 10;
                        piece.name = pieces[y, x].ToString();
                        Renderer pieceRenderer = piece.GetComponentInChildren<Renderer>(true);
                        // The crop works in units of 1/100 of a cell. A convex tab adds 20 units
                        // on its edge, and any other non-flat side adds 10.
                        int offSetX = (pieces[y, x].left == SideType.FLAT) ? 0
                            : pieces[y, x].left == SideType.CONVEX ? 20 : 10;
                        int offSetY = (pieces[y, x].top == SideType.FLAT) ? 0
                            : pieces[y, x].top == SideType.CONVEX ? 20 : 10;
                        float multiplyPix;
                        // Scale comes from the picture's shorter side. For a 1200x800 picture and
                        // height 6, multiplyPix is 800/6/100 ≈ 1.33, so a plain cell spans about
                        // 133 pixels. Cell x=1 with a convex left side starts at (100-20)*1.33 =
                        // 106 pixels.
                        if (pic.width > pic.height)
                        {
                            multiplyPix = (float)pic.height / jigsawHeight / 100;
                        }
                        else
                        {
                            multiplyPix = (float)pic.width / jigsawWidth / 100;
                        }
                        int firstPixelX = (int)((100 * x - offSetX) * multiplyPix);
                        int firstPixelY = (int)((100 * y - offSetY) * multiplyPix);
                        // lastPixelX and lastPixelY hold the crop size, not an end coordinate.
                        // They are cut back so the crop stops at the picture's edge.
                        int lastPixelX = (int)((100 + offSetX
                                                    + ((pieces[y, x].right == SideType.FLAT) ? 0
                                                    : pieces[y, x].right == SideType.CONVEX ? 20 : 10)) * multiplyPix);
                        int lastPixelY = (int)((100 + offSetY
                                                    + ((pieces[y, x].bottom == SideType.FLAT) ? 0
                                                    : pieces[y, x].bottom == SideType.CONVEX ? 20 : 10)) * multiplyPix);
                        if (firstPixelX + lastPixelX > pic.width)
                        {
                            lastPixelX = pic.width - firstPixelX;
                        }
                        if (firstPixelY + lastPixelY > pic.height)
                        {
                            lastPixelY = pic.height - firstPixelY;
                        }
                        // GetPixels counts y from the bottom, while rows here count from the top,
                        // hence the flip.
                        Color[] pieceColors = pic.GetPixels(firstPixelX, pic.height - firstPixelY - lastPixelY,
                            lastPixelX, lastPixelY);
                        Texture2D pieceTexture = new Texture2D(lastPixelX, lastPixelY);
                        pieceTexture.SetPixels(0, 0, lastPixelX, lastPixelY, pieceColors);
                        pieceTexture.Apply();
                        pieceRenderer.materials[0].mainTexture = pieceTexture;
                        pieces[y, x].pieceObj = piece.gameObject;
                        // x receives the row index and y the column index.
                        pieces[y, x].x = y;
                        pieces[y, x].y = x;
                        row.Add(piece);
                    }
                }
            }
            pieceObjs.Add(row);
        }
    }
    void MixPieces()
    {

        foreach (List<Transform> row in pieceObjs)
        {
            foreach (Transform item in row)
            {
                // Each piece goes to a random screen point at least 100 pixels in from every edge,
                // 80 units in front of the main camera.
                Vector3 randPos = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(100, Screen.width - 100), Random.Range(100, Screen.height - 100), 80));
                item.position = new Vector3(randPos.x, randPos.y, randPos.z);
            }
        }
    }

    /// <summary>
    /// Resizes the grid and rebuilds it; being internal, it can be called only from within the same
    /// assembly.
    /// </summary>
    internal void Generate(int width, int height)
    {
        jigsawWidth = width;
        jigsawHeight = height;
        Generate();
    }
}
