/* Stand-in for the older cores' pins_arduino.c, which the upload Makefile copies and compiles:
   here the pin tables come from the variant's pins_arduino.h, which wiring_digital.c includes. */
