/*
 * Lets the player pick up a jigsaw piece with one click, slide it over surfaces under the cursor,
 * and drop it with a second click. On drop it snaps the piece to fitting neighbours.
 * CheckAttachments reads the shared grid from Jigsaw.Instance and records a link on this piece for
 * each neighbour whose facing side fits. It then asks that neighbour to link back, and finally has
 * Jigsaw check whether the puzzle is complete.
 */
using UnityEngine;

public class JPieceController : MonoBehaviour {
    /// <summary>
    /// Layers the cursor ray may hit while dragging; the piece follows the hit point only in x and
    /// z.
    /// </summary>
    public LayerMask mask;

    public bool drag = false;
    public bool activeAttach;

    private void Update()
    {
        if (drag)
        {
            RaycastHit hit;
            // When the ray hits nothing in mask, the piece stays where it was this frame.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask))
            {
                transform.position = new Vector3(hit.point.x, transform.position.y, hit.point.z);
            }
        }
    }

    void OnMouseDown()
    {
        if (!drag)
        {
            // The piece is raised one unit while carried and lowered by the same amount on drop,
            // though a successful snap below sets its height to 0.
            transform.position += Vector3.up;
            drag = true;
        }
        else
        {
            transform.position -= Vector3.up;
            drag = false;
            CheckAttachments(true);
        }
    }

    /// <summary>
    /// firstLevel is true for the dropped piece. That piece runs each matched neighbour's check
    /// with false, which links the neighbour back without further recursion, and it alone calls
    /// CheckFinish.
    /// </summary>
    public void CheckAttachments(bool firstLevel)
    {
        Piece currentPiece = Jigsaw.Instance.GetPieceByGameObject(gameObject);
        Piece[,] pieces = Jigsaw.Instance.Pieces;
        int length0 = pieces.GetUpperBound(0);
        int length1 = pieces.GetUpperBound(1);
        for (int y = pieces.GetLowerBound(0); y <= length0; y++)
        {
            for (int x = pieces.GetLowerBound(1); x <= length1; x++)
            {
                Piece piece = pieces[y, x];
                if (piece.pieceObj != currentPiece.pieceObj)
                {
                    // Only pieces within 13 units are candidates. Each axis has a 3-unit dead
                    // zone: a neighbour 10 units toward +x and 1 unit off in z gives xTry 1 and
                    // yTry 0. An offset beyond 3 on both axes counts as diagonal and is skipped.
                    if (Vector3.Distance(transform.position, piece.pieceObj.transform.position) <= 13)
                    {
                        int xTry = 0;
                        int yTry = 0;
                        if (transform.position.x < piece.pieceObj.transform.position.x - 3)
                        {
                            xTry = 1;
                        }
                        else if (transform.position.x > piece.pieceObj.transform.position.x + 3)
                        {
                            xTry = -1;
                        }

                        if (transform.position.z < piece.pieceObj.transform.position.z - 3)
                        {
                            yTry = 1;
                        }
                        else if (transform.position.z > piece.pieceObj.transform.position.z + 3)
                        {
                            yTry = -1;
                        }

                        if (xTry != 0 || yTry != 0)
                        {
                            if (xTry == 0 || yTry == 0)
                            {
                                if (xTry > 0)
                                {
                                    // Side codes from Generate are 1 or 2 and fit when they sum to
                                    // 3, so a right code of 1 matches a neighbour's left code of
                                    // 2. On a fit the piece moves 9.9 units beside the neighbour
                                    // at height 0. A later match in the scan overwrites an earlier
                                    // snap position.
                                    if ((int)currentPiece.right == (3 - (int)piece.left))
                                    {
                                        transform.position = new Vector3(piece.pieceObj.transform.position.x - 9.9f, 0,
                                            piece.pieceObj.transform.position.z);
                                        // Only this piece stores the link here; the reverse link
                                        // comes from the neighbour's own CheckAttachments call.
                                        currentPiece.rightConnect = piece;
                                        if (firstLevel)
                                        {
                                            currentPiece.rightConnect.pieceObj.GetComponent<JPieceController>().CheckAttachments(false);
                                        }
                                    }
                                }
                                else if (xTry < 0)
                                {
                                    if ((int)currentPiece.left == (3 - (int)piece.right))
                                    {
                                        transform.position = new Vector3(piece.pieceObj.transform.position.x + 9.9f, 0,
                                            piece.pieceObj.transform.position.z);
                                        currentPiece.leftConnect = piece;
                                        if (firstLevel)
                                        {
                                            currentPiece.leftConnect.pieceObj.GetComponent<JPieceController>().CheckAttachments(false);
                                        }
                                    }
                                }

                                // The x and y cases are tested separately, but the check above
                                // lets only one of xTry and yTry be non-zero, so at most one snap
                                // runs per neighbour.
                                if (yTry > 0)
                                {
                                    if ((int)currentPiece.top == (3 - (int)piece.bottom))
                                    {
                                        transform.position = new Vector3(piece.pieceObj.transform.position.x, 0,
                                            piece.pieceObj.transform.position.z - 9.9f);
                                        currentPiece.topConnect = piece;
                                        if (firstLevel)
                                        {
                                            currentPiece.topConnect.pieceObj.GetComponent<JPieceController>().CheckAttachments(false);
                                        }
                                    }
                                }
                                else if (yTry < 0)
                                {
                                    if ((int)currentPiece.bottom == (3 - (int)piece.top))
                                    {
                                        transform.position = new Vector3(piece.pieceObj.transform.position.x, 0,
                                            piece.pieceObj.transform.position.z + 9.9f);

                                        currentPiece.bottomConnect = piece;
                                        if (firstLevel)
                                        {
                                            currentPiece.bottomConnect.pieceObj.GetComponent<JPieceController>()
                                                .CheckAttachments(false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        activeAttach = false;
        if (firstLevel)
        {
            Jigsaw.Instance.CheckFinish();
        }
    }
}
