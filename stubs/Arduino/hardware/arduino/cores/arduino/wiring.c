/* Stand-in for the older core's wiring.c, which the upload Makefile copies and compiles: Debian's
   wiring.c (millis, delay, init), and its hooks.c, where the yield() that delay() calls is. */
#include "/usr/share/arduino/hardware/arduino/avr/cores/arduino/wiring.c"
#include "/usr/share/arduino/hardware/arduino/avr/cores/arduino/hooks.c"
