/*
 * Teaches camera panning and then rotation. Each Process call measures how far the camera moved
 * and turned since the previous call and subtracts that from two budgets: 10 units of travel for
 * the swipe and 70 units of rotation. The rotation budget is drawn down from Init onward in every
 * phase. Hint animations are queued on the tutorial layer's sub-animation player, and the quest is
 * claimed once the rotate-out animation finishes. While a step is active, it sets a public static
 * flag that other code can read to block building selection.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

class QuestTypeTutorialControls : QuestTypeTutorial
{
    enum Phase
    {
        eShowSwipe,
        eWaitForSwipe,
        eShowRotation,
        eWaitForRotation,
        eDone
    }

    /// <summary>
    /// Reset to false at the start of every Process and set again in each phase before eDone, so it
    /// stays true only while a step is running.
    /// </summary>
    public static bool s_BlockBuildingSelection = false;

    Phase m_Phase;
    float m_PreviousRotation;
    /// <summary>
    /// Remaining rotation, reduced by the absolute change on each call; e.g. turning from 10 to 30
    /// and back to 20 uses 20 + 10 = 30, leaving 40.
    /// </summary>
    float m_TargetRotation = 70.0f;
    /// <summary>
    /// Remaining camera travel for the swipe step, reduced by the distance the camera position
    /// moved on each call.
    /// </summary>
    float m_TargetSwipe = 10.0f;
    bool m_HasMetRotationRequirement = false;
    MenuLayerTutorial m_TutorialLayer;
    float m_StateTimer = 0.0f;

    Vector3 m_PreviousPosition = Vector3.zero;

    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data, createdAtLevel);

        m_PreviousRotation = CameraController.GetInstance().GetCurrentRotaion();
    }

    public override void Process()
    {
        base.Process();

        s_BlockBuildingSelection = false;

        if(m_TutorialLayer == null)
        {
            m_TutorialLayer = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerTutorial") as MenuLayerTutorial;
        }

        // Calculate rotation
        float current = CameraController.GetInstance().GetCurrentRotaion();
        // This runs before the switch on every call, so rotation done during the swipe step also
        // counts toward the requirement.
        m_TargetRotation -= Mathf.Abs(current - m_PreviousRotation);
        m_PreviousRotation = current;

        if(m_TargetRotation <= 0.0f)
        {
            m_HasMetRotationRequirement = true;
        }

        switch(m_Phase)
        {
            case Phase.eShowSwipe:
                // Baseline position for measuring the swipe, taken in the same call that queues
                // the hint.
                m_PreviousPosition = CameraController.GetInstance().GetCamera().transform.position;

                m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Swipe_In",0,1.0f,false);
                m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Swipe_Idle",-1,1.0f,false);
                m_Phase = Phase.eWaitForSwipe;

                // Analytics step completed
                SendStepCompleteAnalytic("ShowSwipe");

                s_BlockBuildingSelection = true;
            break;

            case Phase.eWaitForSwipe:
                Vector3 currentPosition = CameraController.GetInstance().GetCamera().transform.position;
                // Distance between two positions, already non-negative; e.g. moves of 4 and 7
                // units leave the budget at -1 and end the step.
                float value = (currentPosition - m_PreviousPosition).magnitude;

                m_PreviousPosition = currentPosition;
                m_TargetSwipe -= Mathf.Abs(value);

                s_BlockBuildingSelection = true;

                if (m_TargetSwipe <= 0.0f)
                {
                    m_TutorialLayer.GetSubAnimationPlayer().PlaySequence("Swipe_Out",0,1.0f,false);

                    // Analytics step completed
                    SendStepCompleteAnalytic("WaitForSwipe");

                    m_Phase = Phase.eShowRotation;
                }
            break;

            case Phase.eShowRotation:
                m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Rotate_In",0,1.0f,false);
                m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("Rotate_Idle",-1,1.0f,false);

                s_BlockBuildingSelection = true;

                // Analytics step completed
                SendStepCompleteAnalytic("ShowRotation");

                m_Phase = Phase.eWaitForRotation;
            break;

            case Phase.eWaitForRotation:

                s_BlockBuildingSelection = true;

                // Besides the rotation budget, the hint player must be on its "Rotate_Idle"
                // sequence before the step can end.
                if(m_HasMetRotationRequirement == true && m_TutorialLayer.GetSubAnimationPlayer().GetCurrentSequence().GetName() == "Rotate_Idle")
                {
                    m_TutorialLayer.GetSubAnimationPlayer().PlaySequence("Rotate_Out",0,1.0f,false);

                    // Analytics step completed
                    SendStepCompleteAnalytic("WaitForRotation");

                    m_Phase = Phase.eDone;

                    m_StateTimer = 3.0f;
                }
            break;

            case Phase.eDone:
                // The claim waits until the rotate-out animation has finished playing.
                if (m_TutorialLayer.GetSubAnimationPlayer().Finished() == true)
                {
                    s_BlockBuildingSelection = false;
                    m_State = QuestState.Claimed;
                }
            break;
        }
    }
}
