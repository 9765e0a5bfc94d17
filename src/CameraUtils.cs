/*
 * Static helpers that move a Unity camera over a floor plane by casting screen-point rays onto the
 * plane and shifting the camera by the difference between hit points. Zooming and rotation tie the
 * camera's X pitch linearly to where its field of view sits between two limits, then move the
 * camera so the floor point under a chosen screen point stays under it. Dragging, screen-edge
 * drift and momentum translate the camera position, and clamping keeps the floor point at screen
 * centre inside X/Z bounds. Momentum is a caller-owned vector passed by ref, decayed toward zero
 * by Time.deltaTime times a rate on each call.
 */
using UnityEngine;

public class CameraUtils
{
    public static float ZoomPerspectiveCamera(Camera camera,
                                            Plane floor,
                                            Vector3 screenFocalPoint,
                                            float zoomChange,
                                            float minFOV,
                                            float maxFOV,
                                            float minRot,
                                            float maxRot,
                                            float yRot)
    {
        // Records the floor point under the focal point before the field of view and pitch change,
        // so the camera can be moved back over it afterwards.
        var ray = CameraController.ScreenPointToRay(screenFocalPoint,camera);
        float dist = 0.0f;
        floor.Raycast(ray, out dist);
        Vector3 touchPosWS = ray.origin + (dist * ray.direction);

        // Adding a positive zoomChange widens the view and zooms out; the result is then clamped
        // to the min/max range.
        camera.fieldOfView += zoomChange;

        if (camera.fieldOfView > maxFOV)
            camera.fieldOfView = maxFOV;

        if (camera.fieldOfView < minFOV)
            camera.fieldOfView = minFOV;

        float fovRange = maxFOV - minFOV;

        // The FOV's fraction of its range: with minFOV 30, maxFOV 60 and a clamped FOV of 45 this
        // is 0.5, and with minRot 40, maxRot 70 the pitch becomes 40 + 30 * 0.5 = 55 degrees.
        float rotLinterp = (camera.fieldOfView - minFOV) / fovRange;

        float rotRange = maxRot - minRot;

        float xRot = minRot + (rotRange * rotLinterp);

        Quaternion quaternion = Quaternion.Euler(xRot, yRot, 0.0f);

        camera.transform.rotation = quaternion;

        // Casting again from the same screen point after the FOV and rotation change finds where
        // that point now lands; moving the camera by the old hit minus the new hit puts the
        // original floor point back under the focal point.
        ray = CameraController.ScreenPointToRay(screenFocalPoint,camera);
        dist = 0.0f;
        floor.Raycast(ray, out dist);
        Vector3 dTouchPosWS = ray.origin + (dist * ray.direction);


        Vector3 camTranlation = touchPosWS - dTouchPosWS;

        camera.transform.position += camTranlation;

        // The returned 0..1 fraction lets the caller know how far zoomed out the camera is.
        return rotLinterp;
    }

    /// <summary>
    /// Same pitch mapping and focal-point compensation as ZoomPerspectiveCamera, but it uses the
    /// camera's current field of view without changing it.
    /// </summary>
    public static void ApplyCameraRotation(Camera camera,
                                                       Plane floor,
                                                       Vector3 screenFocalPoint,                                            
                                                       float minFOV,
                                                       float maxFOV,
                                                       float minRot,
                                                       float maxRot,
                                                       float yRot)
    {
        var ray = CameraController.ScreenPointToRay(screenFocalPoint, camera);
        float dist = 0.0f;
        floor.Raycast(ray, out dist);
        Vector3 touchPosWS = ray.origin + (dist * ray.direction);

        float fovRange = maxFOV - minFOV;

        float rotLinterp = (camera.fieldOfView - minFOV) / fovRange;

        float rotRange = maxRot - minRot;

        float xRot = minRot + (rotRange * rotLinterp);

        Quaternion quaternion = Quaternion.Euler(xRot, yRot, 0.0f);

        camera.transform.rotation = quaternion;

        ray = CameraController.ScreenPointToRay(screenFocalPoint, camera);
        dist = 0.0f;
        floor.Raycast(ray, out dist);
        Vector3 dTouchPosWS = ray.origin + (dist * ray.direction);


        Vector3 camTranlation = touchPosWS - dTouchPosWS;

        camera.transform.position += camTranlation;
    }

    public static void DragCamera(Camera camera,
                                                   Plane floor,
                                                   Vector3 touchPosThisFrame,
                                                   Vector3 touchPosLastFrame,
                                                   ref Vector3 momentum,
                                                   float momentumReductionRate,
                                                   float momentumAccumulationRate)
    {
        var ray = CameraController.ScreenPointToRay(touchPosThisFrame, camera);
        float dist = 0.0f;
        floor.Raycast(ray, out dist);
        Vector3 touchPosWS = ray.origin + (dist * ray.direction);

        ray = CameraController.ScreenPointToRay(touchPosLastFrame, camera);
        dist = 0.0f;
        floor.Raycast(ray, out dist);
        Vector3 dTouchPosWS = ray.origin + (dist * ray.direction);

        // Last-frame hit minus this-frame hit moves the camera opposite to the finger, so the
        // floor point under the finger follows it.
        Vector3 camTranlation = dTouchPosWS - touchPosWS;

        camTranlation.y = 0.0f;//flatten camera translation incase plane is not parallel to the scren

        // Momentum gains the drag and then decays: with deltaTime 0.016 and a reduction rate of 5,
        // Lerp keeps 92% of it; a Lerp factor of 1 or more zeroes it.
        momentum += camTranlation * momentumAccumulationRate;

        momentum = Vector3.Lerp(momentum, Vector3.zero, Time.deltaTime * momentumReductionRate);

        // The camera moves by the raw drag only; momentum affects position only through
        // ApplyMomentum.
        camera.transform.position += camTranlation;
    }

    public static Vector3 RayPlane(Camera camera,
                                            Plane floor,
                                            Vector3 touchPos)
    {
        var ray = CameraController.ScreenPointToRay(touchPos, camera);
        float dist = 0.0f;
        floor.Raycast(ray, out dist);
        Vector3 touchPosWS = ray.origin + (dist * ray.direction);

        return touchPosWS;
    }

    public static void ApplyMomentum(Camera camera,
                                     ref Vector3 momentum,
                                     float momentumReductionRate)
    {
        // Decay happens before the move, so a Lerp factor of 1 or more leaves momentum at zero and
        // the camera does not move.
        momentum = Vector3.Lerp(momentum, Vector3.zero, Time.deltaTime * momentumReductionRate);
        camera.transform.position += momentum;
    }

    public static void ClampCameraViewByCentre(Camera camera,
                                    Plane floor,
                                    float minX,
                                    float maxX,
                                    float minZ,
                                    float maxZ)
    {
        // Casts from the middle of the screen, so bounds apply to the floor point at view centre
        // rather than to the camera's own position.
        var ray = CameraController.ScreenPointToRay(new Vector2(Screen.width,Screen.height)  * 0.5f, camera);
        float dist = 0.0f;
        floor.Raycast(ray, out dist);
        Vector3 touchPosWS = ray.origin + (dist * ray.direction);

        Vector3 allowedPosition = touchPosWS;

        if (allowedPosition.x < minX)
            allowedPosition.x = minX;

        if (allowedPosition.z < minZ)
            allowedPosition.z = minZ;

        if (allowedPosition.x > maxX)
            allowedPosition.x = maxX;

        if (allowedPosition.z > maxZ)
            allowedPosition.z = maxZ;

        // The translation is zero when the centre point is already inside the bounds; y never
        // changes because allowedPosition keeps the hit's y.
        Vector3 camTranlation = allowedPosition - touchPosWS;

        camera.transform.position = camera.transform.position + camTranlation;
    }

    public static void ScreenEdgeDrag(Camera camera,
                                                   Plane floor,
                                                   Vector3 touchPosThisFrame,
                                                   float boundaryPercent = 0.15f,
                                                   float speed = 0.3f)
    {
        Vector3 screenEdgeDrift = Vector3.zero;
        Vector2 touchPercent = new Vector2(touchPosThisFrame.x / Screen.width, touchPosThisFrame.y / Screen.height);


        if (touchPercent.x < boundaryPercent)
        {
            // Left band: with boundaryPercent 0.15, a touch at 7.5% of the width gives 1 - 0.5 =
            // 0.5, so drift -0.5; at the very edge it reaches -1.
            float distToEdge = 1.0f - (touchPercent.x / boundaryPercent);
            screenEdgeDrift.x = -1.0f * distToEdge;
        }
        else if (touchPercent.x > (1.0f - boundaryPercent))
        {

            // Right band mirrors the left: a touch at 92.5% gives (0.925 - 0.85) / 0.15 = 0.5.
            float distToEdge = (touchPercent.x - (1.0f - boundaryPercent)) / boundaryPercent;
            screenEdgeDrift.x = 1.0f * distToEdge;
        }

        if (touchPercent.y < boundaryPercent)
        {
            float distToEdge = 1.0f - (touchPercent.y / boundaryPercent);
            screenEdgeDrift.y = -1.0f * distToEdge;
        }
        else if (touchPercent.y > (1.0f - boundaryPercent))
        {
            float distToEdge = (touchPercent.y - (1.0f - boundaryPercent)) / boundaryPercent;
            screenEdgeDrift.y = 1.0f * distToEdge;
        }

        // Drift is non-zero only when the touch lies inside one of the edge bands.
        if (screenEdgeDrift.magnitude > 0.0f)
        {
            // A throwaway momentum with both rates at zero means DragCamera only translates:
            // nothing accumulates and a Lerp factor of zero keeps it at zero.
            Vector3 momentum = Vector3.zero;

            Vector3 screenCent = new Vector3(Screen.width * 0.5f, Screen.height*0.5f);

            // The screen centre is offset by screen size times drift, speed and deltaTime; with a
            // width of 1000, drift 0.5, speed 0.3 and deltaTime 0.02 that is 3 pixels. Passing the
            // offset point as last frame and the centre as this frame moves the camera toward the
            // touched edge.
            Vector3 edgeDrag = screenCent + new Vector3(Screen.width * screenEdgeDrift.x, Screen.height* screenEdgeDrift.y,0) * speed * Time.deltaTime;
            DragCamera(camera, floor, screenCent, edgeDrag, ref momentum, 0.0f, 0.0f);
        }
    }

    public static void CloneCameraProperties(Camera source, Camera target)
    {
        target.orthographicSize = source.orthographicSize;
        target.orthographic = source.orthographic;
        // World position is copied but rotation is copied as local rotation, so the two match in
        // world space only when both cameras share the same parent orientation.
        target.transform.position = source.transform.position;
        target.transform.localRotation = source.transform.localRotation;
        target.orthographic = source.orthographic;
        target.projectionMatrix = source.projectionMatrix;
        target.fieldOfView = source.fieldOfView;
        target.farClipPlane = source.farClipPlane;
        target.nearClipPlane = source.nearClipPlane;
    }
}
