/*
 * Draws a translucent blue box outline of the area about to be dug or built, using a pool of
 * primitive cubes. UpdatePreview reuses pool slots through GetOrCreatePreviewObject, sizing and
 * placing either one solid box or four frame segments, and deactivates any unused slots. Hide only
 * deactivates the cubes, while Destroy frees the cubes and the shared material; the next
 * UpdatePreview rebuilds them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DigDug
{
    public static class DigDugPreview
    {
        /// <summary>
        /// Pool slots keep fixed roles: slot 0 is the single box or the front segment, and slots 1
        /// to 3 are the back, left and right trench segments.
        /// </summary>
        private static List<GameObject> previewObjs = new List<GameObject>();
        /// <summary>
        /// One material is created lazily and shared by every pooled cube, so its colour changes
        /// all of them together.
        /// </summary>
        private static Material previewMat;

        /// <summary>
        /// Grows the pool until index exists and returns that slot. New cubes start inactive, and
        /// the caller activates the ones it uses.
        /// </summary>
        private static GameObject GetOrCreatePreviewObject(int index)
        {
            while (previewObjs.Count <= index)
            {
                var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
                var col = go.GetComponent<BoxCollider>();
                if (col != null)
                {
                    // The collider is removed so the preview cube takes part in no physics or
                    // raycasts. Object.Destroy takes effect at the end of the frame.
                    Object.Destroy(col);
                }

                var renderer = go.GetComponent<Renderer>();
                if (previewMat == null)
                {
                    var shader = Shader.Find("Sprites/Default");
                    if (shader == null)
                    {
                        // Falls back to Standard when Sprites/Default is not found.
                        shader = Shader.Find("Standard");
                    }
                    previewMat = new Material(shader);
                    previewMat.color = new Color(0f, 0.45f, 1f, 0.35f);
                }
                renderer.material = previewMat;
                
                go.SetActive(false);
                previewObjs.Add(go);
            }
            return previewObjs[index];
        }

        /// <summary>
        /// Mode 0 is Line, 2 is Trench and 3 is Wall; any other value takes the strip path.
        /// Direction 0 extends the area ahead of the player, 1 behind, and any other value centers
        /// it. For the frame segments to line up, right must be the horizontal perpendicular of
        /// forward.
        /// </summary>
        public static void UpdatePreview(Vector3 playerPos, Vector3 forward, Vector3 right, float depth, float length, float width, int mode, int direction)
        {
            float previewHeight = depth; // Allow full depth, including 0

            if (mode != 2) // Line, Rectangle or Wall
            {
                GameObject stripObj = GetOrCreatePreviewObject(0);
                stripObj.SetActive(true);
                // Turning off the other slots clears any trench segments left from a preview drawn
                // in the trench path.
                for (int i = 1; i < previewObjs.Count; i++)
                {
                    if (previewObjs[i] != null) previewObjs[i].SetActive(false);
                }

                float previewLength = length;
                float previewWidth = width;
                if (mode == 0) // Line
                {
                    // The Line preview is always 1 m wide, whatever the width setting.
                    previewWidth = 1f;
                }
                else if (mode == 3) // Wall
                {
                    if (previewHeight > 0f)
                    {
                        // A positive depth is flipped negative, so the wall box extends upward
                        // from playerPos.y instead of downward.
                        previewHeight = -previewHeight;
                    }
                }

                float offset = 0f;
                // For example, length 10 with direction 0 gives offset 5, so the box centre sits 5
                // m ahead and the box spans 0 to 10 m ahead of playerPos.
                if (direction == 0) offset = previewLength / 2f;
                else if (direction == 1) offset = -previewLength / 2f;
                else offset = 0f;

                Vector3 rectCenter = playerPos + (forward * offset);
                // The box is centred half its height below playerPos.y. Depth 2 puts the centre at
                // y-1, spanning y-2 to y; a Wall with depth 2 becomes -2, giving a centre of y+1
                // and a span of y to y+2.
                float baseHeight = playerPos.y - (previewHeight / 2f);
                
                stripObj.transform.position = new Vector3(rectCenter.x, baseHeight, rectCenter.z);
                stripObj.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
                // Abs keeps the Y scale positive when the height is negative.
                stripObj.transform.localScale = new Vector3(previewWidth, Mathf.Abs(previewHeight), previewLength);
            }
            else // Trench (4 border segments)
            {
                float borderThickness = 2f;
                // With a 2 m border, a side of 4 m or less leaves no room for the side segments,
                // whose length is length-4; in that case one solid box is drawn instead.
                if (length <= borderThickness * 2f || width <= borderThickness * 2f)
                {
                    GameObject previewObj = GetOrCreatePreviewObject(0);
                    previewObj.SetActive(true);
                    for (int i = 1; i < previewObjs.Count; i++)
                    {
                        if (previewObjs[i] != null) previewObjs[i].SetActive(false);
                    }

                    float offset = 0f;
                    if (direction == 0) offset = length / 2f;
                    else if (direction == 1) offset = -length / 2f;
                    else offset = 0f;

                    Vector3 rectCenter = playerPos + (forward * offset);
                    float baseHeight = playerPos.y - (previewHeight / 2f);

                    previewObj.transform.position = new Vector3(rectCenter.x, baseHeight, rectCenter.z);
                    previewObj.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
                    previewObj.transform.localScale = new Vector3(width, Mathf.Abs(previewHeight), length);
                }
                else
                {
                    // The frame needs exactly slots 0 to 3, so any slot from 4 upward is switched
                    // off.
                    for (int i = 0; i < 4; i++)
                    {
                        GetOrCreatePreviewObject(i).SetActive(true);
                    }
                    for (int i = 4; i < previewObjs.Count; i++)
                    {
                        if (previewObjs[i] != null) previewObjs[i].SetActive(false);
                    }

                    float offset = 0f;
                    if (direction == 0) offset = length / 2f;
                    else if (direction == 1) offset = -length / 2f;
                    else offset = 0f;

                    float baseHeight = playerPos.y - (previewHeight / 2f);
                    Quaternion rot = Quaternion.LookRotation(forward, Vector3.up);

                    // Front Segment
                    GameObject frontObj = GetOrCreatePreviewObject(0);
                    // Length 10, direction 0: offset 5, so the centre is at 5+5-1 = 9 m and the
                    // segment covers 8 to 10 m ahead.
                    Vector3 frontPos = playerPos + forward * (offset + length / 2f - borderThickness / 2f);
                    frontObj.transform.position = new Vector3(frontPos.x, baseHeight, frontPos.z);
                    frontObj.transform.rotation = rot;
                    frontObj.transform.localScale = new Vector3(width, Mathf.Abs(previewHeight), borderThickness);

                    // Back Segment
                    GameObject backObj = GetOrCreatePreviewObject(1);
                    // With the same numbers the centre is at 5-5+1 = 1 m, covering 0 to 2 m.
                    Vector3 backPos = playerPos + forward * (offset - length / 2f + borderThickness / 2f);
                    backObj.transform.position = new Vector3(backPos.x, baseHeight, backPos.z);
                    backObj.transform.rotation = rot;
                    backObj.transform.localScale = new Vector3(width, Mathf.Abs(previewHeight), borderThickness);

                    // Left Segment
                    GameObject leftObj = GetOrCreatePreviewObject(2);
                    // Width 8 places the centre 3 m to the left. The segment is 2 m wide, so its
                    // outer face lines up with the front and back segments.
                    Vector3 leftPos = playerPos + forward * offset - right * (width / 2f - borderThickness / 2f);
                    leftObj.transform.position = new Vector3(leftPos.x, baseHeight, leftPos.z);
                    leftObj.transform.rotation = rot;
                    // Shortening by two borders (10-4 = 6 m) makes the side fit exactly between
                    // the front and back segments, which already span the full width.
                    leftObj.transform.localScale = new Vector3(borderThickness, Mathf.Abs(previewHeight), length - 2f * borderThickness);

                    // Right Segment
                    GameObject rightObj = GetOrCreatePreviewObject(3);
                    Vector3 rightPos = playerPos + forward * offset + right * (width / 2f - borderThickness / 2f);
                    rightObj.transform.position = new Vector3(rightPos.x, baseHeight, rightPos.z);
                    rightObj.transform.rotation = rot;
                    rightObj.transform.localScale = new Vector3(borderThickness, Mathf.Abs(previewHeight), length - 2f * borderThickness);
                }
            }
        }

        /// <summary>
        /// The cubes stay in the pool for reuse by the next UpdatePreview.
        /// </summary>
        public static void Hide()
        {
            foreach (var obj in previewObjs)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }
        }

        public static void Destroy()
        {
            foreach (var obj in previewObjs)
            {
                if (obj != null)
                {
                    UnityEngine.Object.Destroy(obj);
                }
            }
            // Clearing the list matters because destroyed objects would otherwise stay in the pool
            // and be handed back by GetOrCreatePreviewObject.
            previewObjs.Clear();
            if (previewMat != null)
            {
                UnityEngine.Object.Destroy(previewMat);
                previewMat = null;
            }
        }
    }
}
