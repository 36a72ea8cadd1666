using System.Reflection;
using PelvaLix;
using UnityEngine;

// Does for a scene with a ground, a Simulator and one car what the Unity player does: builds the
// scene, fills the serialized fields as the serializer would, plays frames and prints what the
// simulation computed.
static void Serialize(object component, string field, object value)
{
    component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
}

var ground = new GameObject("Ground");
ground.transform.position = new Vector3(0, -0.5f, 0);
ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
ground.AddComponent<PelvaLix.Material>().userData = 1;

var simulatorObject = new GameObject("Simulator");
simulatorObject.SetActive(false);
simulatorObject.AddComponent<Simulator>().rayTraceLayerMask = ~0;
simulatorObject.SetActive(true);

var carObject = new GameObject("Car");
carObject.SetActive(false);
carObject.transform.position = new Vector3(0, 1, 0);
var car = carObject.AddComponent<Car>();
var calipers = carObject.AddComponent<UpdateCalipers>();
var rigidbody = carObject.GetComponent<Rigidbody>();
rigidbody.mass = 1200;
// What Unity would work out from the car body's colliders.
rigidbody.inertiaTensor = new Vector3(1800, 2000, 500);
rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

string[] names = { "frontLeft", "frontRight", "rearLeft", "rearRight" };
Vector3[] offsets = { new Vector3(-0.8f, 0, 1.3f), new Vector3(0.8f, 0, 1.3f), new Vector3(-0.8f, 0, -1.3f), new Vector3(0.8f, 0, -1.3f) };
var wheels = new Transform[names.Length];
var caliperTransforms = new Transform[names.Length];
for (int i = 0; i < names.Length; ++i)
{
    wheels[i] = new GameObject(names[i] + "Wheel").transform;
    wheels[i].position = carObject.transform.position + offsets[i];
    caliperTransforms[i] = new GameObject(names[i] + "Caliper").transform;
    Serialize(car, "m_" + names[i] + "Wheel", wheels[i]);
    Serialize(calipers, "m_" + names[i] + "Caliper", caliperTransforms[i]);
}
carObject.SetActive(true);

var frontLeft = car.GetWheel(WheelIndex.FrontLeft);
for (int second = 0; second < 12; ++second)
{
    // Frames of 1/60 s, printed every quarter of a second.
    PlayerLoop.Run(15, 1f / 60);
    System.Console.WriteLine($"t={Time.time:F2}s height={carObject.transform.position.y:F3} velocity={car.velocity} " +
        $"wheel={wheels[0].position} caliper={caliperTransforms[0].position} vertForce={frontLeft.vertForce} " +
        $"patch={frontLeft.HasPatch()} load={car.load:F2}");
}

Application.Quit();
