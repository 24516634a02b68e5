/* Stand-in for the Arduino Servo library, which the uploader compiles with every sketch (Debian
   does not package it): up to 8 servos, pulsed one after another by Timer1 in a 20 ms frame. */
#ifndef Servo_h
#define Servo_h

#include <inttypes.h>

class Servo
{
public:
  /* Starts pulsing a pin, at the middle position. */
  uint8_t attach(int pin);
  /* An angle from 0 to 180, or (from 544 up) a pulse width in microseconds. */
  void write(int value);

private:
  uint8_t index;
};

#endif
