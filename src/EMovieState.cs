/*
 * Phases of movie playback: not playing, intro, main loop, outro.
 */
namespace TorroNor
{
    public enum EMovieState
    {
        NOT_PLAYING,
        INTRO,
        MAIN_LOOP,
        OUTRO
    }
}
