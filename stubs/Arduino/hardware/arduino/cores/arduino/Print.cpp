/* Stand-in for the older core's Print.cpp, which the upload Makefile copies and compiles: Debian's
   Print.cpp, and its HardwareSerial0.cpp, where the Serial object is (the older core kept it in
   HardwareSerial.cpp; Debian's two files cannot share one, as both define its private members). */
#include "/usr/share/arduino/hardware/arduino/avr/cores/arduino/Print.cpp"
#include "/usr/share/arduino/hardware/arduino/avr/cores/arduino/HardwareSerial0.cpp"
