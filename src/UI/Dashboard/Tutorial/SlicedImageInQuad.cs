/*
 * Draws a full-size overlay mesh with a rounded-rectangle hole, or a plain quad, using a sprite it
 * loads or paints itself. Set stores the size, hole rectangle and corner size, gets a sprite, then
 * calls UpdateGeometry so OnPopulateMesh rebuilds the vertices. In hole mode the mesh is a 6×6
 * vertex grid; its lines are the outer bounds, the rect edges and the rect edges moved in by
 * cornerSize. UVs of 0, 0.5 and 1 map the corner cells onto the four quarters of a circle texture,
 * and the outer bands onto its edge. SetMeshToQuad switches to a four-vertex quad tinted by
 * vertexColor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class SlicedImageInQuad : Image
    {
        /// <summary>
        /// Outer width and height of the mesh, shared by both modes; y is laid out downward from 0,
        /// so size.y ends up as -size.y.
        /// </summary>
        Vector2 size;
        int cornerSize;
        /// <summary>
        /// Hole rectangle in local units, with y measured down from the top edge.
        /// </summary>
        Rect rect;
        /// <summary>
        /// True selects the single-quad path in OnPopulateMesh instead of the sliced grid.
        /// </summary>
        bool clearMesh;    
        Color vertexColor;

        protected override void Awake()
        {
            base.Awake();
            // The overlay is never hit by UI raycasts, so pointer input reaches the elements
            // beneath it.
            raycastTarget = false;
        }

        public void Set(Vector2 size, string spritePath, int cornerSize, int outlineSize, Rect rect, Color colorOutside, Color colorInside, Color colorOutline)
        {
            clearMesh = false;
            this.size = size;
            this.cornerSize = cornerSize;
            this.rect = rect;

            // The else branch runs whenever a sprite is already assigned or the path is blank, and
            // it paints a new texture in both cases.
            if (!sprite && !string.IsNullOrWhiteSpace(spritePath))
            {
                sprite = Resources.Load<Sprite>(spritePath);
            }
            else
            {
                // The texture circle is twice the corner size, and so is the outline ring, so the
                // texture has twice the pixel density of the mesh corners.
                var tex = CreateTexture(cornerSize * 2, outlineSize * 2, colorOutside, colorOutline, colorInside);
                
                sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(tex.width / 2f, tex.height / 2f), 200);    
            }

            UpdateGeometry();
        }

        public void SetMeshToQuad(Vector2 size, Color vertexColor)
        {
            clearMesh = true;
            this.size = size;
            this.vertexColor = vertexColor;
            sprite = null;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Adds one horizontal line of six vertices at x = 0, rect.x, rect.x+cornerSize,
            // rect.xMax-cornerSize, rect.xMax and size.x, with u = 0, 0, 0.5, 0.5, 1, 1. The area
            // outside the hole gets u 0 or 1, so it samples the texture's outside-colour border.
            void addLine(float y, float yuv)
            {
                float x = 0;
                vh.AddVert( new Vector2(x, y), Color.white, new Vector2(0, yuv));

                x = rect.x;
                vh.AddVert( new Vector2(x, y), Color.white, new Vector2(0, yuv));
                
                x = rect.x + cornerSize;
                vh.AddVert( new Vector2(x, y), Color.white, new Vector2(0.5f, yuv));
                
                x = rect.x + rect.width - cornerSize;
                vh.AddVert( new Vector2(x, y), Color.white, new Vector2(0.5f, yuv));

                x = rect.x + rect.width;
                vh.AddVert( new Vector2(x, y), Color.white, new Vector2(1, yuv));

                x = size.x;
                vh.AddVert( new Vector2(x, y), Color.white, new Vector2(1, yuv));
            }

            // Joins the line that starts at index increment with the next line (increment+6) into
            // five cells of two triangles each. flipLeft and flipRight change the diagonal of the
            // second and fourth cells.
            void addRow(int increment, bool flipLeft, bool flipRight)
            {
                vh.AddTriangle(  0 + increment,  1 + increment,  6 + increment);
                vh.AddTriangle(  1 + increment,  7 + increment,  6 + increment);
                if (flipLeft)
                {
                    vh.AddTriangle(  1 + increment,  2 + increment,  8 + increment);
                    vh.AddTriangle(  1 + increment,  8 + increment,  7 + increment);
                }
                else
                {            
                    vh.AddTriangle(  1 + increment,  2 + increment,  7 + increment);
                    vh.AddTriangle(  2 + increment,  8 + increment,  7 + increment);
                }
                vh.AddTriangle(  2 + increment,  3 + increment,  8 + increment);
                vh.AddTriangle(  3 + increment,  9 + increment,  8 + increment);
                if(flipRight)
                {
                    vh.AddTriangle(  3 + increment,  4 + increment, 10 + increment);
                    vh.AddTriangle(  3 + increment, 10 + increment,  9 + increment);
                }
                else
                {
                    vh.AddTriangle(  3 + increment,  4 + increment,  9 + increment);
                    vh.AddTriangle(  4 + increment, 10 + increment,  9 + increment);
                }
                vh.AddTriangle(  4 + increment,  5 + increment, 10 + increment);
                vh.AddTriangle(  5 + increment, 11 + increment, 10 + increment);
            }

            vh.Clear();

            if (clearMesh)
            {
                vh.AddVert( new Vector2(0, 0), vertexColor, new Vector2(0, 0));
                vh.AddVert( new Vector2(size.x, 0), vertexColor, new Vector2(1, 0));
                vh.AddVert( new Vector2(0, -size.y), vertexColor, new Vector2(0, 1));
                vh.AddVert( new Vector2(size.x, -size.y), vertexColor, new Vector2(1, 1));

                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(1, 3, 2);
            }
            else
            {
                addLine(0, 0);
                addLine(-rect.y, 0);
                addLine(-(rect.y + cornerSize), 0.5f);
                addLine(-(rect.y + rect.height - cornerSize), 0.5f);
                addLine(-(rect.y + rect.height), 1f);
                addLine(-size.y, 1f);

                // Each corner cell's diagonal leaves out the rect's outer corner vertex: top-left
                // 1, top-right 4 (flipRight on row 6), bottom-left 7 (flipLeft on row 18) and
                // bottom-right 10, each plus the row increment.
                addRow(0, false, false);
                addRow(6, false, true);
                addRow(12, false, false);
                addRow(18, true, false);
                addRow(24, false, false);
            }
        }
        
        Texture2D CreateTexture(int radius, int outlineSize, Color colorOutside, Color colorOutline, Color colorInside)
        {
            // Four extra pixels keep a border of the outside colour around the circle. Example:
            // radius 40 gives an 84×84 texture centred at (42,42).
            int textureSize = radius * 2  + 4;

            var tex = new Texture2D(textureSize, textureSize, TextureFormat.RGBA32, false);

            void DrawCircle(Color color, int x, int y, int circleRadius)
            {
                var radius2 = circleRadius * circleRadius;
                var xmin = x - circleRadius;
                var xmax = x + circleRadius;
                var ymin = y - circleRadius;
                var ymax = y + circleRadius;

                for (var xi = xmin; xi < xmax + 1; xi++) {
                    for (var yi = ymin; yi < ymax + 1; yi++) {
                        var dx = x - xi;
                        var dy = y - yi;

                        // Strict less-than keeps pixels at exactly the radius distance unpainted.
                        if (dx * dx + dy * dy < radius2) 
                            tex.SetPixel(xi, yi, color);
                    }
                }
            }
            
            void FillColor(Color color)
            {
                var count = textureSize * textureSize;
                var pixels = new Color[count];

                for (var pi = 0; pi < count; pi++)
                    pixels[pi] = color;

                tex.SetPixels(pixels);
            }

            // Painting order makes the ring: outside fill, then a full outline-coloured disk, then
            // a smaller inside disk. Example: radius 40 and outlineSize 4 leave the outline
            // between distances 36 and 40.
            FillColor(colorOutside);
            
            DrawCircle(colorOutline, textureSize/2, textureSize/2, radius);
            DrawCircle(colorInside, textureSize/2, textureSize/2, radius - outlineSize);

            // No mipmaps, and the CPU copy is released, so this texture cannot be read or
            // repainted after this call.
            tex.Apply(false, true);
            
            return tex;
        }
    }
}
