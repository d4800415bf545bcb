/*
 * Stationary-aim enemy. Every 2 s after its last barrage, it swells for a second and then fires
 * ShotSalvos rings of ShotCount shots, oriented on the flattened direction to the target.
 */
using System.Collections;
using UnityEngine;

public class NovaEnemy : BaseEnemy
{
    [Header("Shooting")]
    public int ShotCount = 12;
    public int ShotSalvos = 10;
    public float SalvoInterval = 0.25f;
    public float ShotInterval;
    public SoundEffect ShootSound;

    public override IEnumerator AI()
    {
        var wffu = new WaitForFixedUpdate();
        var wShot = new WaitForSeconds(ShotInterval);
        var wSalvo = new WaitForSeconds(SalvoInterval);

        var lastShot = 0f;

        yield return new WaitForSeconds(1f);

        while (Health.IsAlive)
        {
            yield return wffu;

            if (Target == null)
            {
                continue;
            }

            TurnTowards(Target.position, 5f);

            if (TimeUtils.Since(lastShot) > 2f)
            {
                yield return SwellThen(1f);

                for (int i = 0; i < ShotSalvos; i++)
                {
                    FlashSprite.Flash();
                    Squash.DoSquash(0.25f);
                    ShootSound.Play(transform.position);
                    for (int j = 0; j < ShotCount; j++)
                    {
                        // The term i % 2 / 2f adds a half step on odd salvos. With 12 shots the
                        // spacing is 30 degrees, and odd rings shift by 15 to fill the gaps of the
                        // even ones.
                        var angle = (j + i % 2 / 2f) / ShotCount * 360f;
                        var targetPosition = transform.position + Quaternion.Euler(0f, angle, 0f) * TargetDelta.FlatY().normalized;
                        ShootRegular(targetPosition, 0f);

                        // With ShotInterval 0, a whole ring fires in one frame. wShot is built
                        // once, so the wait keeps the ShotInterval value read at start.
                        if (ShotInterval > 0f)
                        {
                            yield return wShot;
                        }
                    }

                    yield return wSalvo;
                }

                lastShot = Time.time;
            }
        }
    }
}
