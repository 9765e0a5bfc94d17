/*
 * GameActions hands base action registration to MenuAction. MenuActionPlaySubAnimation plays a
 * named sequence on its layer, passing an integer animation player ID.
 */
using UnityEngine;

using Jet;
namespace Jet.Menus
{
    public class GameActions
    {
        public GameActions()
        {
        }

        public static void RegisterActions()
        {
            // setup base actions
            MenuAction.RegisterActions();
        }

    }

	internal class MenuActionPlaySubAnimation : MenuAction
	{
	    int m_AnimationPlayerID;
		
		public MenuActionPlaySubAnimation()
		{
			
		}
		
		public override void Initialize()
		{
			UnityEngine.Debug.Assert(m_ParamList.Count == 2, "MenuActionSubAnimationPlayer - Incorrect number of params");
			
			// The first param must be an integer string, or int.Parse throws; the second is the
			// sequence name read in RunAction.
			m_AnimationPlayerID = int.Parse(m_ParamList[0]);
		}
		
		public override void RunAction(int playerID, int padID)
		{
			if(m_Layer != null)
			{
				m_Layer.PlayLayerSequence(m_Layer.FindSequence(m_ParamList[1]), false, false, false, false, m_AnimationPlayerID);
			}
		}
	}
}
