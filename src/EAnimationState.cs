/*
 * Phases of an animation: not animating, intro, main loop, outro.
 */
namespace TorroNor
{
    public enum EAnimationState
    {
        NOT_ANIMATING,
        INTRO,
        MAIN_LOOP,
        OUTRO
    }
}
