/*
 * Runs scenes of cars through the Scene base and checks, with xUnit, the simulator's car list,
 * gravity on a disabled car, settling with and without jobs, event counts, wheel and caliper
 * placement, interpolation and wheel accessors. Each second passed to Run gives 50 fixed steps of
 * the stub's 0.02 s, so Run(3) raises each per-step event 150 times.
 */
using System;
using UnityEngine;
using Xunit;

namespace PelvaLix.Tests
{
    public class CarTests : Scene
    {
        [Fact]
        public void CarsRegisterSwapRemoveAndStopWhenDisabled()
        {
            AddSimulator();
            AddGround();
            var first = AddCar();
            var second = AddCar();
            Assert.Equal(0, first.m_carListIndex);
            Assert.Equal(1, second.m_carListIndex);

            // Destroy only queues the car, and running one step ends the frame, so by the next
            // assertion it is gone and the remaining car has moved into the freed index 0.
            UnityEngine.Object.Destroy(first.gameObject);
            Run(step);
            Assert.Equal(0, second.m_carListIndex);

            // Dropped onto the ground while disabled, it gets gravity alone.
            second.enabled = false;
            Run(1);
            // That is 51 steps: one from Run(step) and 50 from Run(1), each adding 9.81 × 0.02 of
            // downward speed.
            Assert.Equal(-9.81f * 51 * step, second.getRigidbody.velocity.y, 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PhysicsStepSettlesCarsOnTheirSprings(bool useJobs)
        {
            // With jobs, more cars than maxCars come in chunks and the ray batch grows.
            var simulator = AddSimulator(useJobs, maxCars: 2);
            AddGround();
            var cars = new[] { AddCar(-4), AddCar(0), AddCar(4) };
            var falling = AddCar(100);
            int pre = 0, post = 0;
            simulator.OnPreSimulationEvent += () => ++pre;
            simulator.OnPostSimulationEvent += () => ++post;

            Run(3);
            Assert.Equal(150, pre);
            Assert.Equal(150, post);
            // Heights after three seconds are compared with those one second later and with the
            // first car's, so the cars must have stopped moving and settled alike at -4, 0 and 4.
            var heights = Array.ConvertAll(cars, Height);
            Run(1);
            foreach (var car in cars)
            {
                Assert.Equal(heights[0], Height(car), 3);
                Assert.Equal(1, car.load, 2);
            }
            // The 200 steps are the 150 of Run(3) plus the 50 of Run(1); the falling car never met
            // the ground, so gravity alone set its velocity.
            Assert.Equal(-9.81f * 200 * step, falling.getRigidbody.velocity.y, 2);

            Simulator.SetSelfFixedUpdate(false);
            Run(1);
            // The count is still 200: with self fixed update off, the last second added no pre
            // events.
            Assert.Equal(200, pre);
            Simulator.UpdateSimulator();
            // A direct UpdateSimulator call steps once, raising post from 200 to 201.
            Assert.Equal(201, post);
        }

        [Fact]
        public void RenderUpdatePutsWheelsWhereTheNativeMatricesSay()
        {
            var simulator = AddSimulator();
            AddGround();
            var car = AddCar();
            var updates = 0;
            simulator.OnUpdateWheelsEvent += () => ++updates;
            Run(3);
            Assert.Equal(150, updates);

            // At rest each wheel's centre stands its radius above the ground, under its top.
            var frontLeft = car.GetWheelTransform(WheelIndex.FrontLeft);
            var topPos = car.GetWheel(WheelIndex.FrontLeft).topPos;
            Assert.Equal(car.transform.position.x + topPos.x, frontLeft.position.x, 4);
            Assert.Equal(0.35f, frontLeft.position.y, 3);
            Assert.Equal(car.transform.position.z + topPos.z, frontLeft.position.z, 4);

            // With self update off, frames no longer move the wheels, so the zero written next
            // stays until UpdateInterpolator puts the wheel back at 0.35.
            Simulator.SetSelfUpdate(false);
            frontLeft.position = Vector3.zero;
            Run(step);
            Assert.Equal(0, frontLeft.position.y);
            Simulator.UpdateInterpolator();
            Assert.Equal(0.35f, frontLeft.position.y, 3);
        }

        [Fact]
        public void CalipersFollowTheirWheels()
        {
            AddSimulator();
            AddGround();
            Transform frontLeft = new GameObject("Caliper").transform, rear1Left = new GameObject("Caliper1").transform;
            var car = AddCar(beforeActivation: carObject =>
            {
                // Only the front-left wheel and a wheel that the car lacks get a caliper.
                var calipers = carObject.AddComponent<UpdateCalipers>();
                // The field names are passed as strings, so renaming a field in UpdateCalipers
                // breaks this test without a compile error.
                Serialize(calipers, "m_frontLeftCaliper", frontLeft);
                Serialize(calipers, "m_rear1LeftCaliper", rear1Left);
            });
            Run(1);
            var wheel = car.GetWheelTransform(WheelIndex.FrontLeft).position;
            Assert.Equal(wheel.x, frontLeft.position.x, 4);
            Assert.Equal(wheel.y, frontLeft.position.y, 4);
            Assert.Equal(wheel.z, frontLeft.position.z, 4);
            // A new transform starts at the origin, so a height of 0 shows that the caliper of the
            // missing wheel was never moved.
            Assert.Equal(0, rear1Left.position.y);
        }

        [Fact]
        public void InterpolationBlendsTheLastTwoStepsOnlyWhenTheRigidbodyInterpolates()
        {
            var simulator = AddSimulator();
            var smooth = AddCar(0, RigidbodyInterpolation.Interpolate);
            var plain = AddCar(4);
            var steps = 0;
            var velocityBeforeStep = Vector3.zero;
            simulator.OnPreSimulationEvent += () => velocityBeforeStep = plain.getRigidbody.velocity;
            simulator.OnPostSimulationEvent += () => ++steps;

            // Half-step frames until the frame that lands on the second step.
            const float half = step / 2;
            while (steps < 2)
            {
                Run(half, half);
            }
            var atStep = smooth.velocity;
            Run(half, half);
            var between = smooth.velocity;
            // After the frame on the second step, one half-step frame leaves Time.time about 0.01
            // past fixedTime, so t is about 0.5 and between must lie midway between the two
            // stepped velocities.
            var t = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
            Run(half, half);
            var atNextStep = smooth.velocity;
            Assert.NotEqual(atStep.y, atNextStep.y);
            Assert.Equal(atStep.y + (atNextStep.y - atStep.y) * t, between.y, 4);

            // The car whose Rigidbody does not interpolate reports the velocity read at the start
            // of the latest step, with no blend.
            Assert.Equal(velocityBeforeStep.y, plain.velocity.y);

            smooth.rpm = 3000;
            plain.rpm = 3000;
            Assert.Equal(3000, smooth.rpm);
            Assert.Equal(3000, plain.rpm);
        }

        [Fact]
        public void WheelAccessorResolvesItsWheel()
        {
            AddSimulator();
            var car = AddCar();
            var accessor = car.gameObject.AddComponent<WheelAccessor>();

            accessor.Init(car, WheelIndex.RearRight);
            Assert.Equal(car.GetWheel(WheelIndex.RearRight), accessor.wheel);
            Assert.NotEqual(car.GetWheel(WheelIndex.RearLeft), accessor.wheel);
            Assert.False(accessor.isFront);
            Assert.False(accessor.isLeft);
            Assert.Same(car.GetWheelTransform(WheelIndex.RearRight), accessor.getTransform);

            accessor.Init(car, WheelIndex.FrontLeft);
            Assert.True(accessor.isFront);
            Assert.True(accessor.isLeft);
        }
    }
}
