/*
 * Loops until threadShouldStop, calling emulator.Update back to back while the console is Playing
 * or Pausing. Updates begin only after a 0.25 second start delay, and the console state is set to
 * Shutdowning on exit.
 */
using System;

public class PhoenixUpdateSingle : PhoenixManager.PhoenixUpdater
{
    private PhoenixManager phoenixManager;
    private Emulator emulator;

    private bool startDelayDone;
    private long startTime;
    private float timecount = 0f;

    public PhoenixUpdateSingle(PhoenixManager manager, Emulator emulator)
    {
        phoenixManager = manager;
        this.emulator = emulator;
    }

    public override void Update()
    {
        startTime = DateTime.UtcNow.Ticks;
        while (!threadShouldStop)
        {
            if (phoenixManager.State == PhoenixManager.ConsoleState.Playing
                || phoenixManager.State == PhoenixManager.ConsoleState.Pausing)
            {
                if (!startDelayDone)
                {
                    TimeSpan timeSpan = new TimeSpan(DateTime.UtcNow.Ticks - startTime);
                    // The delay counts from loop start, not from entering Playing. If Playing
                    // begins after 1 s, updates start at once.
                    if (timeSpan.TotalSeconds > 0.25)
                    {
                        startDelayDone = true;
                    }
                }
                else
                {
                    emulator.Update();
                }
            }
        }

        phoenixManager.State = PhoenixManager.ConsoleState.Shutdowning;
    }
}
