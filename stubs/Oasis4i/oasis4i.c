/* Stand-in for oasis4i.dll, the driver of the Objective Imaging OASIS-4i motion card (the
   Oasis4i P/Invoke surface in Pelmemex.VelnoRia.Wrappers, called by the functional controls): a card whose moves finish at once, keeping axis
   positions (X=1, Y=2, Z=3, F=4, T=5), axis settings and the filter changer in memory. Built as
   liboasis4i.so by stubs/Stubs.csproj; every call returns OI_OK (0) or OI_INVALIDARG (16). */
#include <math.h>
#include <stdio.h>
#include <string.h>

#define NAXES 6
static int isOpen, hardwareMode;
static double pos[NAXES], stepSize[NAXES] = {1, 1, 1, 1, 1, 1}, pitchF = 1, pitchT = 1;
static int ramp[NAXES], cruise[NAXES], sense[NAXES], backlash[NAXES], lastDirection[NAXES];
static int filterCount = 1, filterPos = 1, filterChanger, filterHomeFound;
static double filterHomeOffset, filterHome, filterUnitsPerRev = 360000; /* one turn: 360 degrees in thousandths */

static int axis(int a) { return a >= 1 && a < NAXES; }
/* changer 0 turns the F axis, changer 1 the T axis; its home switch is met at every whole turn from home (0),
   and the home info keeps the last one a move passed */
static void passHome(double from, double to) { double h = (to < from ? ceil(to / filterUnitsPerRev) : floor(to / filterUnitsPerRev)) * filterUnitsPerRev; if (h != from && (h - from) * (to - h) >= 0) filterHome = h; }
static int moveTo(int a, double v) { if (!axis(a)) return 16; lastDirection[a] = v < pos[a]; if (a == 4 + filterChanger) passHome(pos[a], v); pos[a] = v; return 0; }

int OI_CountCards(int *n) { *n = 1; return 0; }
int OI_SetHardwareMode(int m) { hardwareMode = m; return 0; }
int OI_Open(void) { isOpen = 1; return 0; }
int OI_Close(void) { isOpen = 0; return 0; }
int OI_GetDriverOpen(int *b) { *b = isOpen; return 0; }
int OI_ResetHardware(void) { memset(pos, 0, sizeof pos); return 0; }
int OI_GetDriverVersion(char *s, int len) { snprintf(s, len, "OASIS-4i stand-in, mode %d", hardwareMode); return 0; }
int OI_GetTotalAxisCount(int *n) { *n = NAXES - 1; return 0; }
int OI_ReadPCBStatusEx(int *state) { *state = 7; return 0; } /* XA1 board with phase A and B motors */
int OI_WriteDataMemory(unsigned short addr, unsigned short *data, int len) { return 0; }
int OI_DSPCommand(unsigned short cmd) { return 0; }
int OI_ClearUserLimitsXY(void) { return 0; }
int OI_ClearUserLimitsZ(void) { return 0; }
int OI_ClearUserLimitsF(void) { return 0; }
int OI_ClearUserLimitsT(void) { return 0; }

int OI_MoveAxis(int a, double v, int wait) { return moveTo(a, v); }
int OI_ReadAxis(int a, double *v) { if (!axis(a)) return 16; *v = pos[a]; return 0; }
int OI_HaltAxis(int a) { return axis(a) ? 0 : 16; }
int OI_WaitForAxisStopped(int a) { return axis(a) ? 0 : 16; }
/* 0x8000: motor fitted; 128 and 1: last move went backwards, onto the home (negative limit) switch; never 256 (moving) */
int OI_ReadAxisStatus(int a, short *s) { if (!axis(a)) return 16; *s = (short)(0x8000 | (lastDirection[a] ? 129 : 0)); return 0; }
int OI_GetAxisStepSize(int a, double *v) { if (!axis(a)) return 16; *v = stepSize[a]; return 0; }
int OI_SetAxisStepSize(int a, double v) { if (!axis(a)) return 16; stepSize[a] = v; return 0; }
int OI_GetAxisStepsPerRev(int a, int *v) { if (!axis(a)) return 16; *v = 200; return 0; }
int OI_GetAxisMaxMove(int a, int *v) { if (!axis(a)) return 16; *v = 1 << 30; return 0; }
int OI_GetAxisRamp(int a, int *v) { if (!axis(a)) return 16; *v = ramp[a]; return 0; }
int OI_SetAxisRamp(int a, int v) { if (!axis(a)) return 16; ramp[a] = v; return 0; }
int OI_GetRampT(int *v) { *v = ramp[5]; return 0; }
int OI_ReadAxisRampValue(int a, short i, short *interval, short *step) { if (!axis(a)) return 16; *interval = (short)ramp[a]; *step = 1; return 0; }
int OI_SetAxisCruise(int a, int v) { if (!axis(a)) return 16; cruise[a] = v; return 0; }
int OI_SetAxisSense(int a, int v) { if (!axis(a)) return 16; sense[a] = v; return 0; }
int OI_SetAxisBacklash(int a, short v) { if (!axis(a)) return 16; backlash[a] = v; return 0; }

int OI_ReadXY(double *x, double *y) { *x = pos[1]; *y = pos[2]; return 0; }
int OI_ReadZ(double *z) { *z = pos[3]; return 0; }
int OI_ReadF(double *f) { *f = pos[4]; return 0; }
int OI_ReadT(double *t) { *t = pos[5]; return 0; }
int OI_SetPositionXY(double x, double y) { pos[1] = x; pos[2] = y; return 0; }
int OI_SetPositionZ(double z) { pos[3] = z; return 0; }
int OI_StepX(double d, int wait) { return moveTo(1, pos[1] + d); }
int OI_StepY(double d, int wait) { return moveTo(2, pos[2] + d); }
int OI_StepZ(double d, int wait) { return moveTo(3, pos[3] + d); }
int OI_StepF(double d, int wait) { return moveTo(4, pos[4] + d); }
int OI_StepT(double d, int wait) { return moveTo(5, pos[5] + d); }
int OI_SetPitchF(double mm) { pitchF = mm; return 0; }
int OI_SetPitchT(double mm) { pitchT = mm; return 0; }

int OI_SelectFilterChanger(int n) { if (n < 0 || n > 1) return 16; filterChanger = n; return 0; }
int OI_SetFilterCount(int n) { if (n < 1) return 16; filterCount = n; return 0; }
int OI_SetFilterHomeOffset(double d) { filterHomeOffset = d; return 0; }
/* homing finds the switch (the axis reads 0 there), then goes to filter 1 at the home offset */
int OI_InitFilterChanger(int method, double unitsPerRev) { if (unitsPerRev > 0) filterUnitsPerRev = unitsPerRev; filterHomeFound = 1; filterHome = pos[4 + filterChanger] = 0; filterPos = 1; return moveTo(4 + filterChanger, filterHomeOffset); }
int OI_ReadFilterHomeInfo(short *found, double *left, double *right) { *found = (short)filterHomeFound; *left = *right = filterHome; return 0; }
int OI_ReadFilterChangerInfo(double *unitsPerRev, double *spacing) { *unitsPerRev = filterUnitsPerRev; *spacing = filterUnitsPerRev / filterCount; return 0; }
int OI_MoveToFilter(int n, int wait) { if (n < 1 || n > filterCount) return 16; filterPos = n; return moveTo(4 + filterChanger, filterHomeOffset + (n - 1) * filterUnitsPerRev / filterCount); }
int OI_GetFilterPosition(int *n) { *n = filterPos; return 0; }
