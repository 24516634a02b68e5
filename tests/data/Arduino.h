/* A small Arduino.h for compiling generated sketches on this machine; the test sets the clock. */
#include <math.h>
#include <stdlib.h>
typedef bool boolean;
#define INPUT 0
#define OUTPUT 1
#define LOW 0
#define HIGH 1
unsigned long now_ms;
unsigned long millis() { return now_ms; }
void pinMode(int pin, int mode) {}
void digitalWrite(int pin, int value) {}
void analogWrite(int pin, int value) {}
int analogRead(int pin) { return pin; }
int digitalRead(int pin) { return pin % 2; }
