using UnityEngine;


namespace Jet.SVG
{
    public class SVGHitBox : SVGEntity
    {

        /// <summary>
        /// Shared by every hit box; when false, only boxes with m_ForceRender set are outlined.
        /// </summary>
        protected static bool m_ShowHitBoxes;
        protected bool       m_ForceRender;
            

        static SVGHitBox()
        {
        }

        public SVGHitBox()
        {
            SetSVGEntityType(SVGEntityType.SVGEntityType_HitBox);
        }


        public static bool GetShowHitBoxes()
        {
            return m_ShowHitBoxes;
        }


        public void ForceRender( bool render )
        {
            m_ForceRender = render;
        }


        ~SVGHitBox()
        {

        }


        public override void Render()
        {

            base.Render();


            if (!m_ShowHitBoxes && !m_ForceRender)
            {
                return;
            }



            // Debug overlay: a translucent red quad over the box area.
            SDSSpriteRenderer.Sprite sprite = new SDSSpriteRenderer.Sprite();



            // Build the raw vertices
            Vector3[] verts = new Vector3[4];

            float  left = qs.x; 
            float  top = qs.y;
            float  right = left + m_Size.x;
            float  bottom = top + m_Size.y;


            // Transform the verts using the world matrix. Also adds the translation row on top of
            // MultiplyPoint3x4, so the matrix is expected to keep its translation in row 3.
            SetWorldQuad(verts, GetWorldMatrix(), left, top, right, bottom);


            Color rgba = new Color( 1, 0, 0, 0.75f );


            sprite.SetVerts(verts);
            sprite.SetColor(rgba);
            MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(sprite);
        }



    }
}
