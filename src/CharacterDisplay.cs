/*
 * Shows the player's characters as a grid of clickable images inside a scroll view and reports
 * clicks through one shared handler. Display opens or closes the canvas and stores the handler.
 * RenderCharacterGallery clears old entries, sizes the cells from the canvas, builds a RawImage
 * button per character and makes the new container the scroll content. While the display is open,
 * Update rebuilds the grid whenever the canvas size changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using static JSON;

public class CharacterDisplay : MonoBehaviour
{
    public bool open { get; private set; }

    /// <summary>
    /// Shared by all instances and by every button built; it defaults to logging the clicked
    /// object's name.
    /// </summary>
    private static Action<GameObject> OnCharacterClicked = (b) =>
    {
        Debug.Log(b.name);
    };

    public GameObject CanvasGameObject;
    public GameObject ScrollRect;

    public Texture2D defaultLoadingTexture;
    
    private Vector2 canvasSize = new Vector2();

    public void Test()
    {
        Debug.Log("Test");
    }

    private void Start()
    {
        canvasSize = CanvasGameObject.GetComponent<RectTransform>().sizeDelta;
    }

    private void Update()
    {
        if (open)
        {
            if (CheckClearCanvas())
                RenderCharacterGallery();
        }

    }

    public void Display(bool b, Action<GameObject> OnClicked)
    {
        // A repeated open or close is ignored and does not replace the handler.
        if(b == open) {
            return;
        }

        OnCharacterClicked = OnClicked;
        open = b;

        CanvasGameObject.SetActive(b);

        if (!b)
        {
            return;
        }

        CheckClearCanvas();

        if (ScrollRect.transform.childCount != REFERENCE.Characters.MyCharacters.Length)
        {
            RenderCharacterGallery();
        }

    }

    /// <summary>
    /// Opens or closes with a handler that does nothing on click.
    /// </summary>
    public void Display(bool b)
    {
        Display(b, (a) =>
        {

        });
    }

    /// <summary>
    /// Clears the scroll view's children when the canvas size changed or forceClear is set, but
    /// returns true only for a size change, so Update rebuilds only on a resize.
    /// </summary>
    private bool CheckClearCanvas(bool forceClear = false)
    {
        var newSize = CanvasGameObject.GetComponent<RectTransform>().sizeDelta;

        var b = (newSize != canvasSize);
        if (b || forceClear)
        {
            canvasSize = newSize;
            foreach (Transform t in ScrollRect.transform)
            {
                Destroy(t.gameObject);
            }
        }


        return b;

    }

    public void RenderCharacterGallery()
    {
        var characters = REFERENCE.Characters.MyCharacters;

        if (characters.Length == 0)
        {
            return;
        }

        CheckClearCanvas(true);

        var rect = CanvasGameObject.GetComponent<RectTransform>();

        float maxWidth = rect.sizeDelta.x;
        float maxHeight = rect.sizeDelta.y;

        int minImgSize = 200;
        int maxImgSize = 350;
        int maxRowsPerSite = 5;


        var rowHeight = (int)Math.Floor(maxHeight / maxRowsPerSite);
        // The row height is a fifth of the canvas height, clamped to 200..350; for a 1000 by 1200
        // canvas it is 240.
        var imgSize = rowHeight > maxImgSize ? maxImgSize : rowHeight < minImgSize ? minImgSize : rowHeight;


        var imgHeight = imgSize;
        var imgWidth = imgSize;

        // The cast comes before the division, so this is integer division: 0.9 * 1000 = 900, and
        // 900 / 240 = 3 columns.
        var columns = (int)Math.Floor(0.9 * maxWidth) / imgWidth;
        var columnOffset = imgSize;
        var rowOffset = -imgSize;
        var margin = 20;

        // Centres each row on the anchor: with a size of 240 and 3 columns, startx = 120 - 360 =
        // -240, which puts the cells at -240, 0 and 240.
        var startx = imgWidth / 2 - (int)Math.Floor(columnOffset * columns / 2f);
        var starty = -(int)(imgSize / 2d);

        Debug.Log("columns " + columns.ToString() + " startx " + startx.ToString());
        var arrays = HelperFunction.ArrayToMatrix(characters, columns);

        GameObject container = new GameObject("Container");

        RectTransform rectTransform = container.AddComponent<RectTransform>();

        rectTransform.sizeDelta = new Vector2(imgWidth * arrays[0].Length, imgHeight * arrays.Length + margin);
        container.transform.SetParent(CanvasGameObject.transform);

        for (int i = 0; i < arrays.Length; i++)
        {
            for (int j = 0; j < arrays[i].Length; j++)
            {
                var characterData = arrays[i][j];

                GameObject gameObject = new GameObject(characterData.AssetName);

                gameObject.transform.parent = container.transform;

                gameObject.AddComponent<ImageCharacterData>().characterData = characterData;

                var image = gameObject.AddComponent<RawImage>();

                var myIRectTransform = gameObject.GetComponent<RectTransform>();

                // Anchors each cell at the top centre of the container, so rows run downward from
                // its top edge.
                myIRectTransform.anchorMin = new Vector2(0.5f, 1);
                myIRectTransform.anchorMax = new Vector2(0.5f, 1);

                myIRectTransform.sizeDelta = new Vector2(imgHeight, imgWidth);
                myIRectTransform.anchoredPosition = new Vector2(startx + j * columnOffset, starty + i * rowOffset);
                if (characterData.ImageTexture == null)
                {
                    
                    image.color = new Color(0, 0, 0);

                    image.texture = defaultLoadingTexture;

                    // A black tint hides the placeholder until the texture loads; the callback
                    // then swaps in the texture and replaces the tint so it shows.
                    characterData.LoadImageTexture((texture) =>
                    {
                        image.texture = texture;
                        image.color = new Color(255,255,255,255);     
                    });
                }
                else
                {
                    image.texture = characterData.ImageTexture;
                }

                AddButton(gameObject);

                
            }
        }

        // The container is built under the canvas, set as the scroll content and moved down by
        // half its height before it goes under ScrollRect.
        ScrollRect.GetComponent<ScrollRect>().content = rectTransform;

        rectTransform.anchoredPosition = new Vector2(0, -rectTransform.sizeDelta.y / 2);

        container.transform.SetParent(ScrollRect.transform);
    }

    void AddButton(GameObject obj)
    {
        Button button = obj.AddComponent<Button>();

        
        // The lambda reads OnCharacterClicked when clicked, not when the button is made.
        button.onClick.AddListener(() => OnCharacterClicked(obj));

        button.targetGraphic = obj.GetComponent<RawImage>();
        
    }
}
