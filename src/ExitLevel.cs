/*
 * Moves the run on to the next section as soon as this level plays, then yields one frame.
 */
using System;
using System.Collections;

public class ExitLevel : Level
{
    public Level Destination;

    public override IEnumerator Play(LevelOption options, LevelOption[] nextLevelOptions, Action<LevelOption> selectOption)
    {
        Section.GoToNextSection();
        yield return null;
    }
}
