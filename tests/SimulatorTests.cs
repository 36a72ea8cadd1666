/*
 * Checks that the Simulator's settings reach the native manager, and how its singleton behaves.
 * The first test sets and reads multithreading, the joint iteration count, drift mode and the
 * integer and float parameters. The second follows a duplicate Simulator, a new instance made on
 * demand, a scene copy used before its own Awake, and shutdown after Application.Quit, after which
 * cars are no longer registered.
 */
using System;
using UnityEngine;
using Xunit;

namespace PelvaLix.Tests
{
    public class SimulatorTests : Scene
    {
        [Fact]
        public void SettingsReachTheNativeManager()
        {
            AddSimulator();

            Simulator.SetMT(true);
            // Multithreading turns on only when ProcessorCount − 2 > 1. With 4 cores that is 2 >
            // 1, so it turns on; with 3 cores it is 1 > 1, so it stays off.
            Assert.Equal(Environment.ProcessorCount - 2 > 1, Simulator.GetMT());
            Simulator.SetMT(false);
            Assert.False(Simulator.GetMT());

            // A fresh Simulator reports 4 joint iterations.
            Assert.Equal(4, Simulator.jointIterationCount);
            Simulator.jointIterationCount = 7;
            Assert.Equal(7, Simulator.jointIterationCount);

            Simulator.driftMode = true;
            Assert.True(Simulator.driftMode);
            Simulator.driftMode = false;
            Assert.False(Simulator.driftMode);

            // drift4WD is pushed at start; the version is read-only.
            Assert.Equal(1, Simulator.GetParamInt(ParamInt.Drift4WDMode));
            Simulator.SetParamInt(ParamInt.Drift4WDMode, 0);
            Assert.Equal(0, Simulator.GetParamInt(ParamInt.Drift4WDMode));
            // Writing the Version parameter has no effect, and the version reads back as 1.
            Simulator.SetParamInt(ParamInt.Version, 5);
            Assert.Equal(1, Simulator.version);

            Simulator.SetParamFloat(0, 2.5f);
            Assert.Equal(2.5f, Simulator.GetParamFloat(0));
        }

        [Fact]
        public void SingletonKeepsTheFirstAndStopsWhenQuitting()
        {
            var first = AddSimulator();
            Assert.Same(first, Simulator.instance);

            // A second copy destroys itself at the end of the frame and leaves the first running.
            var second = new GameObject("Second");
            second.AddComponent<Simulator>();
            Run(step);
            // Unity's object comparison treats a destroyed object as false, which is what this
            // checks.
            Assert.False(second);
            Assert.Same(first, Simulator.instance);
            Assert.Equal(1, Simulator.version);

            // With none left, the first use makes one.
            UnityEngine.Object.Destroy(first.gameObject);
            Run(step);
            // Reading instance while none exists makes a new Simulator.
            var made = Simulator.instance;
            Assert.True(made);
            Assert.NotSame(first, made);
            Assert.Equal(1, Simulator.version);

            // A scene copy read, here by a car, before its own Awake keeps its settings.
            UnityEngine.Object.Destroy(made.gameObject);
            Run(step);
            Simulator configured = null;
            var registered = AddCar(beforeActivation: carObject =>
            {
                configured = carObject.AddComponent<Simulator>();
                configured.maxCars = 4;
            });
            Run(step);
            Assert.True(configured);
            Assert.Same(configured, Simulator.instance);
            // The car that read the Simulator it was configured with was registered first, at list
            // index 0.
            Assert.Equal(0, registered.m_carListIndex);

            Application.Quit();
            // After Quit the instance is cleared, and reading it does not make a new one.
            Assert.Null(Simulator.instance);
            var car = AddCar();
            // A car added after shutdown is not registered: its list index is −1 and its native
            // pointer is zero.
            Assert.Equal(-1, car.m_carListIndex);
            Assert.Equal(IntPtr.Zero, car.GetNative());
        }
    }
}
