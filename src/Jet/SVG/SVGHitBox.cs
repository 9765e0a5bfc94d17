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
            Matrix4x4 matrix = GetWorldMatrix();

            float  left = qs.x; 
            float  top = qs.y;
            float  right = left + m_Size.x;
            float  bottom = top + m_Size.y;


            verts[0].Set( left, top, 0 );
            verts[1].Set( right, top, 0 );
            verts[2].Set( left, bottom, 0 );
            verts[3].Set( right, bottom, 0 );


            // Transform the verts using the world matrix
            for( int i=0; i<4; i++ )
            {
                verts[i] = matrix.MultiplyPoint3x4( verts[i] );
                // Also adds the translation row on top of MultiplyPoint3x4, so the matrix is
                // expected to keep its translation in row 3.
                verts[i].x += matrix.GetRow(3).x;
                verts[i].y += matrix.GetRow(3).y;
            }


            Color rgba = new Color( 1, 0, 0, 0.75f );


            sprite.SetVerts(verts);
            sprite.SetColor(rgba);
            MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(sprite);
        }



    }
}
