/*
 * Runs the emulator in step with network frames. It loops until threadShouldStop, consuming one
 * FrameInfo per emulated frame, numbered by emulatorCycles. Between frames it serves state backup
 * and reset requests flagged on the MultiplayerManager. Each frame gets one 60 FPS frame of time,
 * less any catch-up speedup and the time already spent, and the core fills that budget. However
 * the loop ends, the console state becomes Shutdowning.
 */
using System;
using System.Threading;
using proto;
using proto.msg_ingame;

public class PhoenixUpdateMultiPlayer : PhoenixManager.PhoenixUpdater
{
    private static int TARGET_FPS = 60;
    /// <summary>
    /// Divided by 1000 for Thread.Sleep, this becomes 16 ms by integer division.
    /// </summary>
    private static int DELTA_MICRO = 16667; //1s/60FPS

    private static int BUFFER_TO_START_SPEEDUP = 4;
    private static int BUFFER_TO_END_SPEEDUP = 0;
    /// <summary>
    /// Each sped-up frame is shortened by buffer*DELTA_MICRO/180, so over 180 frames the saved time
    /// adds up to about buffer frames.
    /// </summary>
    private static int SPEEDUP_FRAME = TARGET_FPS * 3;
    private static int MAX_SPEEDUP_MICRO = 15000;

    /// <summary>
    /// DateTime ticks are 100 ns, so ten ticks make one microsecond.
    /// </summary>
    private static long TICK_PER_MICROSECONDS = 10;

    private PhoenixManager phoenixManager;
    private MultiplayerManager multiplayerManager;
    private Emulator emulator;
    private int emulatorCycles;
    private bool isSpeedupOn;
    private int speedupAtBuffer;
    private int speedupTime; //microsecond

    public PhoenixUpdateMultiPlayer(PhoenixManager manager, MultiplayerManager multiplayerManager, Emulator emulator)
    {
        phoenixManager = manager;
        this.multiplayerManager = multiplayerManager;
        this.emulator = emulator;
    }

    public override void Update()
    {
        var startTime = DateTime.UtcNow;

        try
        {
            while (!threadShouldStop)
            {
                // Backup and reset are exclusive in one pass: if both are flagged, backup runs
                // first and reset runs on the next pass.
                if (multiplayerManager.needBackupState) //backup state
                {
                    multiplayerManager.needBackupState = false;
                    // emulatorCycles here is the number of the next frame this loop will request.
                    var frame = emulatorCycles;

                    byte[] state = emulator.GetGameState(true);

                    multiplayerManager.sendUploadState(state, frame);
                }
                else if (multiplayerManager.needResetState) //reset state 
                {
                    // Jumps to resetFrame, loads the state if one was sent, then steps one past
                    // it. Example: resetFrame 120 makes 121 the next requested frame. A null or
                    // empty state keeps the emulator as it is but still moves the counter.
                    emulatorCycles = multiplayerManager.resetFrame;
                    byte[] state = multiplayerManager.resetState;
                    if (state != null && state.Length > 0)
                    {
                        emulator.SetGameState(state, true);
                    }

                    emulatorCycles++;
                    multiplayerManager.needResetState = false;
                    multiplayerManager.resetFrame = 0;
                    multiplayerManager.resetState = null;
                }

                //No playing -> sleep 1/60s
                PhoenixManager.ConsoleState consoleState = phoenixManager.State;
                if (!(consoleState == PhoenixManager.ConsoleState.Playing))
                {
                    Thread.Sleep(DELTA_MICRO / 1000);

                    startTime = DateTime.UtcNow; //Must set time in sleep state
                }
                else
                {
                    multiplayerManager.PhoenixUpdate();
                    // Null means that frame has not arrived. The counter then stays put, and the
                    // same frame is requested again after a 16 ms sleep.
                    FrameInfo frameInfo = multiplayerManager.getAvailableFrame(emulatorCycles);

                    if (frameInfo != null)
                    {
                        if (frameInfo.input1 != null)
                            emulator.UpdateInputP1(frameInfo.input1);

                        if (frameInfo.input2 != null)
                            emulator.UpdateInputP2(frameInfo.input2);

                        var sleeptimeMicro = calculateSleepTimeMicro();
                        // Subtracts the microseconds since the previous UpdateInMicro returned or
                        // the last sleep ended. Example: a 16667 budget with 5000 elapsed leaves
                        // 11667; anything over budget clamps to 0.
                        sleeptimeMicro -= (int) ((DateTime.UtcNow.Ticks - startTime.Ticks) / TICK_PER_MICROSECONDS);
                        sleeptimeMicro = sleeptimeMicro < 0 ? 0 : sleeptimeMicro;

                        emulator.UpdateInMicro(sleeptimeMicro);
                        startTime = DateTime.UtcNow;

                        emulatorCycles++;
                    }
                    else
                    {
                        onOutOfFrame();

                        Thread.Sleep(DELTA_MICRO / 1000); //wait to get more frame... Must be short-time wait
                        startTime = DateTime.UtcNow; // Must set time in sleep state
                    }
                }
            }
        }
        catch (Exception e)
        {
            PhoenixDebug.LogError("ERROR MULTI---------------------------------------------------------");
            PhoenixDebug.LogError(e);
        }


        phoenixManager.State = PhoenixManager.ConsoleState.Shutdowning;
    }

    private int calculateSleepTimeMicro()
    {
        var buffer = multiplayerManager.countBuffer(emulatorCycles);
        // Speedup starts at 4 buffered frames. Example: buffer 4 gives 4*16667/180 = 370 µs saved,
        // a 16297 µs frame. The 15000 cap applies from buffer 163, leaving 1667 µs per frame.
        if (!isSpeedupOn)
        {
            if (buffer >= BUFFER_TO_START_SPEEDUP)
            {
                isSpeedupOn = true;
                speedupAtBuffer = buffer;
                speedupTime = buffer * DELTA_MICRO / SPEEDUP_FRAME;
                speedupTime = speedupTime > MAX_SPEEDUP_MICRO ? MAX_SPEEDUP_MICRO : speedupTime;
                PhoenixDebug.Log("START SPEEDUP: " + speedupTime);
            }
        }
        else
        {
            // While speeding up, the saving is recomputed only when the buffer passes its previous
            // peak. A shrinking buffer keeps the old value until it reaches 0, which ends the
            // speedup.
            if (buffer > speedupAtBuffer)
            {
                isSpeedupOn = true;
                speedupAtBuffer = buffer;
                speedupTime = buffer * DELTA_MICRO / SPEEDUP_FRAME;
                speedupTime = speedupTime > MAX_SPEEDUP_MICRO ? MAX_SPEEDUP_MICRO : speedupTime;
                PhoenixDebug.Log("START SPEEDUP: " + speedupTime);
            }
            else if (buffer <= BUFFER_TO_END_SPEEDUP)
            {
                PhoenixDebug.Log("END SPEEDUP: " + speedupTime);
                isSpeedupOn = false;
                speedupTime = 0;
            }
        }


        return DELTA_MICRO - speedupTime;
    }

    private void onOutOfFrame()
    {
        //no-op
    }
}
