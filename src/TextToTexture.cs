using UnityEngine;

/// <summary>
/// Renders a line of text into an existing texture using the first layer of a glyph-sheet font,
/// optionally over a tiled background. Every pixel of the target is overwritten, and Apply is
/// called once at the end.
/// </summary>
public class TextToTexture
{

    public static bool WriteText(string text, Texture2D toTexture, string fontName ,bool stretchHeight , Color fontColour, Texture2D background, Vector2 bgTile,bool colourIsMultiply)
    {
        // Checked first because LoadFont is called on this instance; without the check a missing
        // manager would throw instead of returning false.
        if( Jet.SVG.FontManager.Instance() == null )
        {
            Jet.Debug.LogError( "TextToTexture.WriteText  font manager not ready" );
            return false;
        }

        Jet.SVG.FontResource font = Jet.SVG.FontManager.Instance().LoadFont(fontName);

        if (font == null)
        {
            Jet.Debug.LogError("TextToTexture.WriteText cant find font:" + fontName);
            return false;
        }

        Jet.SVG.FontLayer layer = font.GetLayer(0);
       

        if( layer == null )
        {
            Jet.Debug.LogError("TextToTexture.WriteText font must have atleast one layer , only the first layer will be used");
            return false;
        }
 



        //lets draw the background into the texture
        if (background != null)
        {
            // Background is sampled bilinearly with UVs multiplied by bgTile, so bgTile (2,1)
            // repeats the image twice across and once down, assuming the background texture wraps.
            for (int x = 0; x < toTexture.width; x++)
            {
                for (int y = 0; y < toTexture.height; y++)
                {
                    float u = (float)x / (float)toTexture.width;
                    float v = (float)y / (float)toTexture.height;

                    Color bgColour = background.GetPixelBilinear(u * bgTile.x, v * bgTile.y);
                    toTexture.SetPixel(x, y, bgColour);
                } 
            }

        }
        else
        //if theres no background , mkae transparent
        {
            // Without a background the target is cleared to transparent, so pixels of an earlier
            // render never show through.
            for (int x = 0; x < toTexture.width; x++)
            {
                for (int y = 0; y < toTexture.height; y++)
                { 
                    toTexture.SetPixel(x, y, Color.clear);
                }
            }

        }

        // MinScale is the gap in pixels added after every character. It drops from 10 until
        // text.Length * MinScale fits in half the width; for long text it can reach 0 and the gaps
        // disappear.
        int MinScale = 10;//ok we wont make it smaller than this.. better to cut off the text
        int ActualWidth = 0;
        bool IsInWindow = false;
        while (!IsInWindow && MinScale != 0)
        {
            // Example: a 256 wide texture with 20 characters gives 200 > 128, then 180, ... until
            // 6 * 20 = 120 fits, so MinScale ends at 6.
            ActualWidth = text.Length * MinScale;
            if (ActualWidth > toTexture.width / 2)//ok we dont want to print too much outside the image
            {
                MinScale--;
            }
            else
            {
                IsInWindow = true;
            }
        }

        int wholeHeight = toTexture.height;
        // Whatever is left after the gaps is split evenly per character. An empty string divides
        // by zero here, so callers must pass at least one character.
        float fWholeWidth = toTexture.width - ActualWidth;
        fWholeWidth = fWholeWidth / text.Length;//ok now the width foe each letter
        int wholeWidth = (int)fWholeWidth;
        // Cells are capped to square so a short line on a wide texture does not stretch glyphs
        // wider than they are tall.
        if (wholeWidth > wholeHeight)
        {
            wholeWidth = wholeHeight;//not bigger than the height (or we glitch)
        }
        // With stretchHeight the glyphs fill the full texture height; otherwise each glyph is
        // drawn as a square cell of wholeWidth.
        int usedHeight = stretchHeight ? toTexture.height : wholeWidth;
        int TotalWidth = wholeWidth * text.Length + ActualWidth;

        // Rounding down wholeWidth and the square cap leave spare pixels; half of them are put on
        // the left so the line is centred.
        int TotalPlus = toTexture.width - TotalWidth;//this is how much shiuld be empty
        int topAt = TotalPlus / 2;//spce at the left  


        int left = topAt;//total used from now on
        int height = 0;


        string GoString = string.Copy( text);


        float numberWidth = layer.GetNumberFixedWidth();
        int i = 0;
         Texture2D FontImage =  layer.GetFontTexture(0).mainTexture as Texture2D;
        while (i < GoString.Length)
        {
            int unicode = 0;
            // The byte count returned here is not used to advance; i moves one char at a time
            // below, so each C# char is decoded as one code point.
            int utf8Bytes = Jet.SVG.UTF8.UTF8toUnicode(out unicode, GoString.Substring(i));


                // 160 is the non-breaking space; both kinds only advance the pen and draw nothing.
                if (unicode == (int)' ' || unicode== 160)  // spaces dont get printed!
                {
                    left += wholeWidth;
                }
                else
                {

                    // The code point is narrowed to short for the lookup, so values above 32767
                    // wrap before FindEntry sees them.
                    Jet.SVG.FontEntry entry = layer.FindEntry((short)unicode, 0);
                    if (entry != null)
                    {
                        float w = entry.GetWidth();

                        // Narrow glyphs get a smaller drawn width: the glyph width over 150,
                        // clamped to 0.1..1, of the cell. Example: width 75 in a 40 pixel cell
                        // gives scale 20 and an inset of (40-20)/2-1 = 9 on each side.
                        float scaleSmaller = (w / 150f);
                        scaleSmaller = Mathf.Clamp(scaleSmaller, 0.1f, 1f);
                        float scale = (scaleSmaller * wholeWidth);
                        float scaleNotpossible = (float)(wholeWidth - scale) / 2f-1;
                        // V is flipped with 1 - v because glyph sheet V runs top-down while
                        // texture pixel rows run bottom-up.
                        Vector2 FromBottomLeft = new Vector2(entry.GetU(), 1f - (entry.GetV() + entry.GetDV()));//these are the UV coords for this glyph
                        Vector2 FromTopRight = new Vector2(entry.GetU() + entry.GetDU(), 1f - (entry.GetV()));
                        Vector2 ToTopLeft = new Vector2(left + scaleNotpossible, height);// this just centres them a bit
                        Vector2 ToBottomRight = new Vector2(left + (wholeWidth - scaleNotpossible), height + usedHeight);

                        Copy(toTexture, FontImage, ToTopLeft, ToBottomRight, FromBottomLeft, FromTopRight, fontColour, background, bgTile, colourIsMultiply);
                        left += wholeWidth;
                    }
                 
                    else
                    {
                        // Characters missing from the font still take up a cell so the rest of the
                        // line keeps its spacing.
                        left += wholeWidth;
                    }

                }
            i++;
            // The per-character gap is added for every character, spaces and missing glyphs
            // included.
            left += MinScale;
            
        }

        // SetPixel only changes the CPU copy; Apply uploads it so the result appears on the GPU.
        toTexture.Apply();
        return true;
    }


    /// <summary>
    /// Scales the glyph's UV rectangle onto a pixel rectangle of the target. Only the glyph sheet's
    /// alpha is kept; its RGB is always replaced by fontColour.
    /// </summary>
    static void Copy(Texture2D to, Texture2D from, Vector2 tlPixelTo, Vector2 blPixelTo, Vector2 uv0from, Vector2 uv1from,
        Color fontColour, Texture2D background, Vector2 bgTile, bool colourIsMultiply)

    {//this copy and scaling is full of maths in the UV coord system
        Vector2 WidthHeightOfArea = blPixelTo - tlPixelTo;//thissiz of the plce in pixels were gonna render this  

        for (int x = 0; x < WidthHeightOfArea.x; x++)
        {
            for (int y = 0; y < WidthHeightOfArea.y; y++)
            {
                float u = (float)x / WidthHeightOfArea.x;//for clamping and making sure

                float v = (float)y / WidthHeightOfArea.y;

                //ok using the limits of uv from the top left corner to bottom right of the letter , lets lerp all the values from the TO image
                float newU = Mathf.Lerp(uv0from.x, uv1from.x, u);
                float newV = Mathf.Lerp(uv0from.y, uv1from.y, v);

                //ok in the to image get the exact pixel and get it as a texture coord for the background 
                int tox = (int)tlPixelTo.x + x;
                int toy = (int)tlPixelTo.y + y;

                // Target pixel position is turned back into a UV so the background under the glyph
                // is sampled with the same tiling as the fill pass and the glyph blends
                // seamlessly.
                float BgU = (float)tox / (float)to.width;
                float BgV = (float)toy / (float)to.height;

                if (background != null)
                {
                    Color getFromPixel = from.GetPixelBilinear(newU, newV);
                    Color getBgPixel = background.GetPixelBilinear(BgU * bgTile.x,BgV * bgTile.y);

                    getFromPixel.r = fontColour.r;
                    getFromPixel.g = fontColour.g;
                    getFromPixel.b = fontColour.b;

                    if (colourIsMultiply)
                    {
                        // In multiply mode the background is tinted by the font colour rather than
                        // covered, blended in by glyph alpha.
                        getFromPixel = Color.Lerp(getBgPixel, getBgPixel * fontColour, getFromPixel.a);
                    }
                    else
                    {
                        getFromPixel = Color.Lerp(getBgPixel, getFromPixel, getFromPixel.a);
                    }

                    to.SetPixel(tox, toy, getFromPixel);
                }
                else
                {
                    Color getFromPixel = from.GetPixelBilinear(newU, newV);

                    getFromPixel.r = fontColour.r;
                    getFromPixel.g = fontColour.g;
                    getFromPixel.b = fontColour.b;
                    // With no background any partly covered pixel is forced fully opaque, which
                    // gives hard glyph edges instead of antialiased ones.
                    if (getFromPixel.a > 0)
                    {
                        getFromPixel.a = 1f;
                    }

                    to.SetPixel(tox, toy, getFromPixel);


                }
            }
        }

    }

}
