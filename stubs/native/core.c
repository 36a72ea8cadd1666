/* Stand-in for the package's native physics core: a plain spring-and-damper wheel model, built by
 * gcc into libPelvaLixCore.so so that the package runs here. What it does not model reads 0. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define WHEELS 8

typedef struct { float x, y, z; } Vec3;
typedef struct { float x, y; } Vec2;
typedef struct { float m[16]; } Mat4; /* column by column; column 3 is the position */
typedef struct { Vec3 normal; float distance; } Plane;
typedef struct { Vec2 start, end; } Line2D;
typedef struct { Vec2 min, max; } Graph2DParams;

typedef struct
{
    int surfaceType;
    float friction, rollFriction, bumpMin, bumpMax, bumpScale, bump2Min, bump2Max, bump2Scale;
} Material;

typedef struct { Vec3 target, normal; Material *material; int userdata, noHit; } RaycastResult;

typedef struct
{
    float mass;
    Vec3 localCenterMass, inertia, velocity, angularVelocity;
    Mat4 localToWorld;
} RigidBodyDesc;

/* The wheel settings that are only stored and read back. */
#define WHEEL_FLOATS(X) \
    X(FrictionMultiplier, frictionMultiplier) X(AddRollFriction, addRollFriction) X(ToeIn, toeIn) \
    X(Camber, camber) X(Caster, caster) X(Kingpin, kingpin) X(WheelCenterTrail, wheelCenterTrail) \
    X(AddSteerAngle, addSteerAngle) X(DeformOffset, deformOffset) X(DeformAngle, deformAngle) \
    X(Radius, radius) X(Mass, mass) X(TyrePressure, tyrePressure) X(MaxSpringLen, maxSpringLen) \
    X(SpringCoef, springCoef) X(MaxHelperLen, maxHelperLen) X(HelperCoef, helperCoef) \
    X(DamperGasResistance, gasResistance) X(DamperGasResistanceRatio, gasResistanceRatio) \
    X(DamperBumpSlowLimit, bumpSlowLimit) X(DamperBumpFastLimit, bumpFastLimit) \
    X(DamperReboundSlowLimit, reboundSlowLimit) X(DamperReboundFastLimit, reboundFastLimit) \
    X(MidBump, midBump) X(HydraulicBumpStopperSize, stopperSize) \
    X(HydraulicBumpStopperDamping, stopperDamping) X(AbsorbCoef, absorbCoef) X(SlowBump, slowBump) \
    X(FastBump, fastBump) X(SlowRebound, slowRebound) X(FastRebound, fastRebound) X(RollAngle, rollAngle)
#define WHEEL_INTS(X) \
    X(DamperMidBumpMode, midBumpMode) X(DamperFastReboundMode, fastReboundMode) \
    X(HydraulicBumpStopperMode, stopperMode) X(LeftHanded, leftHanded)
/* Outputs this model never computes. */
#define WHEEL_ZEROS(X) \
    X(SAVol) X(SRVol) X(SR) X(BestSlipAngle) X(BestSlipRatio) X(AlignMom) X(SmokeIntensity) X(SkidVolume)
#define WHEEL_ZERO_VECTORS(X) X(LongForce) X(LatForce) X(SmokeVel)

#define FIELD(name, field) float field;
#define INT_FIELD(name, field) int field;

typedef struct
{
    WHEEL_FLOATS(FIELD)
    WHEEL_INTS(INT_FIELD)
    int enabled, hasPatch;
    float width, w, w0, sa, spin, springLen;
    Vec3 topPos, vertForce, rayOrigin, patchLeft, patchRight, patchCnt, patchN;
    RaycastResult hit;
} Wheel;

typedef struct Manager Manager;

typedef struct
{
    Manager *manager;
    Wheel wheels[WHEELS];
    RigidBodyDesc desc;
    Mat4 render;
    float renderT, rpm, load, longAccel, sideAccel, vertAccel, angAccel;
    Vec3 prevVelocity, prevAngularVelocity, accel, totalForce, totalTorque;
    int rayWheel[WHEELS], rayCount;
} Car;

#define PARAMS 16

struct Manager
{
    Vec3 gravity;
    int threadsNum, jointIterationCount, driftMode, paramInt[PARAMS];
    float paramFloat[PARAMS];
    Car **cars;
    int carCount;
};

static Vec3 v3(float x, float y, float z) { Vec3 r = { x, y, z }; return r; }
static Vec3 add(Vec3 a, Vec3 b) { return v3(a.x + b.x, a.y + b.y, a.z + b.z); }
static Vec3 sub(Vec3 a, Vec3 b) { return v3(a.x - b.x, a.y - b.y, a.z - b.z); }
static Vec3 scale(Vec3 a, float s) { return v3(a.x * s, a.y * s, a.z * s); }
static float dot(Vec3 a, Vec3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
static Vec3 cross(Vec3 a, Vec3 b) { return v3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
static float length(Vec3 a) { return sqrtf(dot(a, a)); }
static Vec3 column(const Mat4 *m, int c) { return v3(m->m[c * 4], m->m[c * 4 + 1], m->m[c * 4 + 2]); }
static Vec3 axis(const Mat4 *m, int c) { Vec3 a = column(m, c); return scale(a, 1.0f / length(a)); }

static Vec3 transformPoint(const Mat4 *m, Vec3 p)
{
    return add(column(m, 3), add(scale(column(m, 0), p.x), add(scale(column(m, 1), p.y), scale(column(m, 2), p.z))));
}

static Mat4 multiply(const Mat4 *a, const Mat4 *b)
{
    Mat4 r;
    for (int c = 0; c < 4; ++c)
        for (int row = 0; row < 4; ++row)
        {
            float s = 0;
            for (int k = 0; k < 4; ++k)
                s += a->m[k * 4 + row] * b->m[c * 4 + k];
            r.m[c * 4 + row] = s;
        }
    return r;
}

/* ---- Manager ---- */

EXPORT Manager *CX_CreateManager(void)
{
    Manager *m = calloc(1, sizeof(Manager));
    m->gravity = v3(0, -9.81f, 0);
    m->threadsNum = 1;
    m->jointIterationCount = 4;
    return m;
}

EXPORT void CX_DestroyManager(Manager *m)
{
    for (int i = 0; i < m->carCount; ++i)
        free(m->cars[i]);
    free(m->cars);
    free(m);
}

EXPORT void CX_SetGravity(Manager *m, const Vec3 *gravity) { m->gravity = *gravity; }
EXPORT void CX_SetThreadsNum(Manager *m, int n) { m->threadsNum = n; }
EXPORT int CX_GetThreadsNum(Manager *m) { return m->threadsNum; }
EXPORT void CX_SetJointIterationCount(Manager *m, int n) { m->jointIterationCount = n; }
EXPORT int CX_GetJointIterationCount(Manager *m) { return m->jointIterationCount; }
EXPORT void CX_SetDriftMode(Manager *m, int mode) { m->driftMode = mode; }
EXPORT int CX_IsDriftMode(Manager *m) { return m->driftMode; }

/* Parameter 0 is ParamInt.Version: it reads this stand-in's version, 1, and takes no writes. */
EXPORT void CX_SetParamInt(Manager *m, int par, int val)
{
    if (par > 0 && par < PARAMS)
        m->paramInt[par] = val;
}

EXPORT void CX_GetParamInt(Manager *m, int par, int *val)
{
    if (par >= 0 && par < PARAMS)
        *val = par == 0 ? 1 : m->paramInt[par];
}

EXPORT void CX_SetParamFloat(Manager *m, int par, float val)
{
    if (par >= 0 && par < PARAMS)
        m->paramFloat[par] = val;
}

EXPORT void CX_GetParamFloat(Manager *m, int par, float *val)
{
    if (par >= 0 && par < PARAMS)
        *val = m->paramFloat[par];
}

/* ---- Car ---- */

EXPORT Car *CX_CreateCar(Manager *m)
{
    Car *car = calloc(1, sizeof(Car));
    car->manager = m;
    for (int i = 0; i < WHEELS; ++i)
    {
        Wheel *w = &car->wheels[i];
        w->radius = 0.35f;
        w->width = 0.25f;
        w->mass = 20;
        w->maxSpringLen = 0.3f;
        w->springLen = w->maxSpringLen;
        w->springCoef = 40000;
        w->slowBump = 4000;
        w->frictionMultiplier = 1;
        w->hit.noHit = 1;
    }
    m->cars = realloc(m->cars, sizeof(Car *) * (m->carCount + 1));
    m->cars[m->carCount++] = car;
    return car;
}

EXPORT void CX_DestroyCar(Manager *m, Car *car)
{
    for (int i = 0; i < m->carCount; ++i)
        if (m->cars[i] == car)
        {
            m->cars[i] = m->cars[--m->carCount];
            free(car);
            return;
        }
}

EXPORT Wheel *CX_CarGetWheel(Car *car, int index) { return &car->wheels[index]; }
EXPORT void CX_CarSetRigidBody(Car *car, const RigidBodyDesc *desc) { car->desc = *desc; }

/* One ray per enabled wheel, in wheel order, down the body from the wheel's top. */
EXPORT void CX_CarCallBeforeGetRayTraceInfo(Car *car)
{
    car->rayCount = 0;
    for (int i = 0; i < WHEELS; ++i)
    {
        car->wheels[i].hit.noHit = 1;
        if (car->wheels[i].enabled)
        {
            car->wheels[i].rayOrigin = transformPoint(&car->desc.localToWorld, car->wheels[i].topPos);
            car->rayWheel[car->rayCount++] = i;
        }
    }
}

EXPORT int CX_CarGetRayTraceInfo(Car *car, Vec3 *origins, Vec3 *directions, float *maxDistances, int maxRays)
{
    int count = car->rayCount < maxRays ? car->rayCount : maxRays;
    for (int k = 0; k < count; ++k)
    {
        Wheel *w = &car->wheels[car->rayWheel[k]];
        origins[k] = w->rayOrigin;
        directions[k] = scale(axis(&car->desc.localToWorld, 1), -1);
        maxDistances[k] = w->maxSpringLen + w->radius;
    }
    return count;
}

EXPORT void CX_CarSetRayTraceResults(Car *car, const RaycastResult *results, int count)
{
    for (int k = 0; k < count && k < car->rayCount; ++k)
        car->wheels[car->rayWheel[k]].hit = results[k];
}

EXPORT void CX_ProcessCar(Car *car, float dt, float rcpDt)
{
    const Mat4 *body = &car->desc.localToWorld;
    Vec3 right = axis(body, 0), up = axis(body, 1), forward = axis(body, 2);
    Vec3 v = car->desc.velocity, omega = car->desc.angularVelocity;
    Vec3 centre = transformPoint(body, car->desc.localCenterMass);
    float totalFz = 0;

    car->totalForce = car->totalTorque = v3(0, 0, 0);
    for (int i = 0; i < WHEELS; ++i)
    {
        Wheel *w = &car->wheels[i];
        if (!w->enabled)
            continue;
        w->hasPatch = 0;
        w->vertForce = v3(0, 0, 0);
        w->springLen = w->maxSpringLen;
        if (!w->hit.noHit)
        {
            Vec3 hit = w->hit.target, arm = sub(hit, centre);
            float springLen = length(sub(hit, w->rayOrigin)) - w->radius;
            w->springLen = springLen < 0 ? 0 : springLen > w->maxSpringLen ? w->maxSpringLen : springLen;
            Vec3 pointVelocity = add(v, cross(omega, arm));
            float fz = w->springCoef * (w->maxSpringLen - w->springLen) - w->slowBump * dot(pointVelocity, up);
            if (fz < 0)
                fz = 0;
            w->vertForce = scale(up, fz);
            car->totalForce = add(car->totalForce, scale(up, fz * dt));
            car->totalTorque = add(car->totalTorque, cross(arm, scale(up, fz * dt)));
            totalFz += fz;
            w->hasPatch = 1;
            w->patchCnt = hit;
            w->patchN = w->hit.normal;
            w->patchLeft = sub(hit, scale(right, w->width / 2));
            w->patchRight = add(hit, scale(right, w->width / 2));
        }
        float vf = dot(v, forward), vr = dot(v, right);
        w->w = w->w0 = vf / w->radius;
        w->spin += w->w * dt;
        w->sa = fabsf(vf) < 0.1f && fabsf(vr) < 0.1f ? 0 : atan2f(vr, fabsf(vf));
    }

    car->accel = scale(sub(v, car->prevVelocity), rcpDt);
    car->longAccel = dot(car->accel, forward);
    car->sideAccel = dot(car->accel, right);
    car->vertAccel = dot(car->accel, up);
    car->angAccel = dot(sub(omega, car->prevAngularVelocity), up) * rcpDt;
    car->prevVelocity = v;
    car->prevAngularVelocity = omega;
    car->load = car->desc.mass > 0 ? totalFz / (car->desc.mass * length(car->manager->gravity)) : 0;
}

/* Hands out the cars in chunks of at most maxCars; the iterator is the index of the next chunk. */
EXPORT void *CX_GetProcessLists(Manager *m, void *iterator, Car **cars, void *jointCars, int maxCars, int maxJointCars,
    int *count, int *jointCount)
{
    int start = (int)(intptr_t)iterator, n = m->carCount - start;
    if (n > maxCars)
        n = maxCars;
    memcpy(cars, m->cars + start, sizeof(Car *) * n);
    *count = n;
    *jointCount = 0;
    return start + n < m->carCount ? (void *)(intptr_t)(start + n) : NULL;
}

EXPORT void CX_Update(Manager *m, float dt)
{
    for (int i = 0; i < m->carCount; ++i)
        CX_ProcessCar(m->cars[i], dt, 1.0f / dt);
}

EXPORT void CX_CarGetTotals(Car *car, Vec3 *force, Vec3 *torque)
{
    *force = car->totalForce;
    *torque = car->totalTorque;
}

EXPORT void CX_CarSetRenderMatrix(Car *car, const Mat4 *matrix, float t)
{
    car->render = *matrix;
    car->renderT = t;
}

/* Render matrix x translation to the wheel's centre x its spin about local x. */
static void wheelMatrices(Car *car, Mat4 *matrices, int count, int spin)
{
    for (int i = 0; i < count && i < WHEELS; ++i)
    {
        Wheel *w = &car->wheels[i];
        float a = spin ? w->spin : 0, c = cosf(a), s = sinf(a);
        Mat4 local = { { 1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, w->topPos.x, w->topPos.y - w->springLen, w->topPos.z, 1 } };
        matrices[i] = multiply(&car->render, &local);
    }
}

EXPORT void CX_CarGetWheelMatrixArray(Car *car, Mat4 *matrices, int count) { wheelMatrices(car, matrices, count, 1); }
EXPORT void CX_CarGetCaliperMatrixArray(Car *car, Mat4 *matrices, int count) { wheelMatrices(car, matrices, count, 0); }

EXPORT float CX_CarGetRPM(Car *car) { return car->rpm; }
EXPORT void CX_CarSetRPM(Car *car, float rpm) { car->rpm = rpm; }
EXPORT float CX_CarGetLoad(Car *car) { return car->load; }
EXPORT float CX_CarGetLongAccel(Car *car) { return car->longAccel; }
EXPORT float CX_CarGetSideAccel(Car *car) { return car->sideAccel; }
EXPORT float CX_CarGetVertAccel(Car *car) { return car->vertAccel; }
EXPORT float CX_CarGetAngAccel(Car *car) { return car->angAccel; }
EXPORT float CX_CarGetSteerAngle(Car *car) { return 0; }
EXPORT void CX_CarGetVelocity(Car *car, Vec3 *v) { *v = car->desc.velocity; }
EXPORT void CX_CarGetAngularVelocity(Car *car, Vec3 *v) { *v = car->desc.angularVelocity; }
EXPORT void CX_CarGetAccelVector(Car *car, Vec3 *v) { *v = car->accel; }

/* ---- Wheel ---- */

#define WHEEL_ACCESSORS(type, name, field) \
    EXPORT type CX_WheelGet##name(Wheel *w) { return w->field; } \
    EXPORT void CX_WheelSet##name(Wheel *w, type value) { w->field = value; }
#define FLOAT_ACCESSORS(name, field) WHEEL_ACCESSORS(float, name, field)
#define INT_ACCESSORS(name, field) WHEEL_ACCESSORS(int, name, field)
#define ZERO(name) EXPORT float CX_WheelGet##name(Wheel *w) { return 0; }
#define ZERO_VECTOR(name) EXPORT void CX_WheelGet##name(Wheel *w, Vec3 *v) { *v = v3(0, 0, 0); }

WHEEL_FLOATS(FLOAT_ACCESSORS)
WHEEL_INTS(INT_ACCESSORS)
WHEEL_ZEROS(ZERO)
WHEEL_ZERO_VECTORS(ZERO_VECTOR)

EXPORT int CX_WheelIsEnabled(Wheel *w) { return w->enabled; }
EXPORT void CX_WheelSetEnable(Wheel *w, int enable) { w->enabled = enable; }
EXPORT void CX_WheelGetTopPos(Wheel *w, Vec3 *v) { *v = w->topPos; }
EXPORT void CX_WheelSetTopPos(Wheel *w, const Vec3 *v) { w->topPos = *v; }
EXPORT float CX_WheelGetWidth(Wheel *w) { return w->width; }
EXPORT float CX_WheelGetW(Wheel *w) { return w->w; }
EXPORT float CX_WheelGetW0(Wheel *w) { return w->w0; }
EXPORT float CX_WheelGetSA(Wheel *w) { return w->sa; }
EXPORT void CX_WheelGetVertForce(Wheel *w, Vec3 *v) { *v = w->vertForce; }
EXPORT int CX_WheelHasPatch(Wheel *w) { return w->hasPatch; }
EXPORT int CX_WheelGetSmoke(Wheel *w) { return 0; }
EXPORT Material *CX_WheelGetPatchMaterial(Wheel *w) { return w->hasPatch ? w->hit.material : NULL; }
EXPORT int CX_WheelGetSurfaceType(Wheel *w) { return w->hasPatch && w->hit.material ? w->hit.material->surfaceType : 0; }

/* User data comes from the hit's material; without one the read fails. */
EXPORT int CX_WheelGetUserData(Wheel *w, int *userData)
{
    *userData = w->hit.userdata;
    return w->hasPatch && w->hit.material != NULL;
}

EXPORT int CX_WheelGetPatch(Wheel *w, Vec3 *left, Vec3 *right, Vec3 *cnt, Vec3 *n)
{
    *left = w->patchLeft;
    *right = w->patchRight;
    *cnt = w->patchCnt;
    *n = w->patchN;
    return w->hasPatch;
}

EXPORT int CX_WheelGetMarkPatch(Wheel *w, Vec3 *left, Vec3 *right, Vec3 *cnt, Vec3 *n)
{
    return CX_WheelGetPatch(w, left, right, cnt, n);
}

EXPORT int CX_WheelGetDeform(Wheel *w, Vec3 *cnt, Vec3 *lat, Vec3 *lon, Plane *plane)
{
    memset(plane, 0, sizeof(Plane));
    *cnt = *lat = *lon = v3(0, 0, 0);
    return 0;
}

/* ---- Material ---- */

/* Each surface type's values, by type. */
static const Material s_surfaces[] = {
    { 0, 1, 0.07f, -0.025f, 0.025f, 200, -0.01f, 0, -40 } /* Asphalt */
};

EXPORT Material *CX_CreateMaterial(void)
{
    Material *mat = malloc(sizeof(Material));
    *mat = s_surfaces[0];
    return mat;
}

EXPORT void CX_DestroyMaterial(Material *mat) { free(mat); }
EXPORT int CX_MaterialGetSurfaceType(Material *mat) { return mat->surfaceType; }

EXPORT void CX_MaterialSetSurfaceType(Material *mat, int type)
{
    if (type >= 0 && type < (int)(sizeof(s_surfaces) / sizeof(s_surfaces[0])))
        *mat = s_surfaces[type];
    mat->surfaceType = type;
}

#define MATERIAL_ACCESSORS(name, field) \
    EXPORT float CX_MaterialGet##name(Material *mat) { return mat->field; } \
    EXPORT void CX_MaterialSet##name(Material *mat, float value) { mat->field = value; }
MATERIAL_ACCESSORS(Friction, friction)
MATERIAL_ACCESSORS(RollFriction, rollFriction)
MATERIAL_ACCESSORS(BumpMin, bumpMin)
MATERIAL_ACCESSORS(BumpMax, bumpMax)
MATERIAL_ACCESSORS(BumpScale, bumpScale)
MATERIAL_ACCESSORS(Bump2Min, bump2Min)
MATERIAL_ACCESSORS(Bump2Max, bump2Max)
MATERIAL_ACCESSORS(Bump2Scale, bump2Scale)

/* ---- Race calculator: one for the whole library ---- */

#define MAX_SPEED 100.0f

static struct
{
    Car *car;
    int numVerts, closed, numMats;
    const float *dist;
    const Vec3 *tan, *right, *rVec;
    float *maxspd;
    Material **mats;
} s_race;

EXPORT void CX_RaceCalculator_SetCar(Car *car) { s_race.car = car; }

/* Keeps the caller's pointers: the caller keeps that memory alive. */
EXPORT void CX_RaceCalculator_SetRoadSpline(int numVerts, int closed, const float *dist, const Vec3 *tan, const Vec3 *right,
    const Vec3 *rVec, float *maxspd)
{
    s_race.numVerts = numVerts;
    s_race.closed = closed;
    s_race.dist = dist;
    s_race.tan = tan;
    s_race.right = right;
    s_race.rVec = rVec;
    s_race.maxspd = maxspd;
}

EXPORT void CX_RaceCalculator_SetRoadMaterials(int numVerts, Material *const *mats)
{
    s_race.mats = realloc(s_race.mats, sizeof(Material *) * numVerts);
    memcpy(s_race.mats, mats, sizeof(Material *) * numVerts);
    s_race.numMats = numVerts;
}

static float raceGrip(int i)
{
    float mu = i < s_race.numMats && s_race.mats[i] ? s_race.mats[i]->friction : 1;
    return mu * (s_race.car ? length(s_race.car->manager->gravity) : 9.81f);
}

/* The next vertex, wrapping on a closed spline; -1 past the end of an open one. */
static int raceNext(int i)
{
    return i + 1 < s_race.numVerts ? i + 1 : s_race.closed ? 0 : -1;
}

static float raceDs(int i, int next)
{
    return length(sub(s_race.rVec[next], s_race.rVec[i]));
}

EXPORT void CX_RaceCalculator_UpdateSpeedMap(void)
{
    for (int i = 0; i < s_race.numVerts; ++i)
    {
        int next = raceNext(i);
        if (next < 0)
        {
            s_race.maxspd[i] = i > 0 ? s_race.maxspd[i - 1] : MAX_SPEED;
            continue;
        }
        float k = length(sub(s_race.tan[next], s_race.tan[i])) / raceDs(i, next);
        s_race.maxspd[i] = k < 1e-6f ? MAX_SPEED : fminf(sqrtf(raceGrip(i) / k), MAX_SPEED);
    }
}

/* Accelerates at the grip limit from vertex to vertex, never above the speed map. */
EXPORT float CX_RaceCalculator_UpdateLapTime(float v0, int startIndex, int finishIndex, int updateSpeedMap)
{
    if (updateSpeedMap)
        CX_RaceCalculator_UpdateSpeedMap();
    float v = fminf(v0, s_race.maxspd[startIndex]), t = 0;
    int i = startIndex;
    do
    {
        int next = raceNext(i);
        if (next < 0 || (i == finishIndex && !s_race.closed))
            break;
        float ds = raceDs(i, next);
        float vNext = fminf(s_race.maxspd[next], sqrtf(v * v + 2 * raceGrip(i) * ds));
        t += 2 * ds / (v + vNext);
        v = vNext;
        i = next;
    } while (i != finishIndex);
    return t;
}

/* ---- Graph: page 0 draws the spring curve of the wheel given as contextParam ---- */

EXPORT void CX_Graph_GetLines2D(Car *car, int page, int contextParam, Line2D *lines, int maxLines, int *numLines,
    Graph2DParams *gp)
{
    *numLines = 0;
    if (page != 0 || contextParam < 0 || contextParam >= WHEELS)
        return;
    Wheel *w = &car->wheels[contextParam];
    int n = maxLines < 16 ? maxLines : 16;
    for (int j = 0; j < n; ++j)
    {
        float c0 = w->maxSpringLen * j / n, c1 = w->maxSpringLen * (j + 1) / n;
        lines[j].start = (Vec2){ c0, w->springCoef * c0 };
        lines[j].end = (Vec2){ c1, w->springCoef * c1 };
    }
    *numLines = n;
    gp->min = (Vec2){ 0, 0 };
    gp->max = (Vec2){ w->maxSpringLen, w->springCoef * w->maxSpringLen };
}
