/*
 * Galaxy variant of TargetMapper that points its VideoPlayer at a URL from ContentDownloader
 * whenever it is enabled; found and lost run the base behavior unchanged.
 */
using UnityEngine;
using Vuforia;
using UnityEngine.Video;

public class TargetMapperGalaxy : TargetMapper {

    public VideoPlayer videoPlayer;
    private void OnEnable()
    {
        videoPlayer.source = VideoSource.Url;
        // Read again on every enable, so a changed path takes effect the next time the object is
        // enabled.
        videoPlayer.url = ContentDownloader.InvitationVideo0Path;
    }

    public override void OnTrackingFound(TrackableBehaviour target)
    {
        base.OnTrackingFound(target);


    }

    public override void OnTrackingLost(TrackableBehaviour target)
    {
        base.OnTrackingLost(target);
    }


}
