/* Stand-in for the Arduino Servo library: see Servo.h. */
#include <Arduino.h>
#include <avr/interrupt.h>
#include "Servo.h"

#define MAX_SERVOS 8
#define MIN_PULSE 544
#define MAX_PULSE 2400
#define FRAME 20000

static struct { uint8_t pin; unsigned int ticks; } servos[MAX_SERVOS];
static uint8_t count = 0;
static volatile int8_t current = -1;

/* Timer1 counts at F_CPU / 8. */
static unsigned int ticks(unsigned long us) { return (unsigned int)((F_CPU / 1000000L) * us / 8); }

/* Ends the current servo's pulse and starts the next one's; after the last, waits out the frame. */
ISR(TIMER1_COMPA_vect)
{
  if (current >= 0 && current < count) digitalWrite(servos[current].pin, LOW);
  else { TCNT1 = 0; current = -1; }
  current++;
  if (current < count)
  {
    OCR1A = TCNT1 + servos[current].ticks;
    digitalWrite(servos[current].pin, HIGH);
  }
  else OCR1A = ticks(FRAME);
}

uint8_t Servo::attach(int pin)
{
  if (count >= MAX_SERVOS) return 0;
  pinMode(pin, OUTPUT);
  index = count;
  servos[index].pin = pin;
  servos[index].ticks = ticks(1500);
  if (count++ == 0)
  {
    TCCR1A = 0;
    TCCR1B = _BV(CS11);
    TCNT1 = 0;
    OCR1A = ticks(FRAME);
    TIFR1 |= _BV(OCF1A);
    TIMSK1 |= _BV(OCIE1A);
  }
  return index;
}

void Servo::write(int value)
{
  if (value < MIN_PULSE) value = map(constrain(value, 0, 180), 0, 180, MIN_PULSE, MAX_PULSE);
  uint8_t sreg = SREG;
  cli();
  servos[index].ticks = ticks(constrain(value, MIN_PULSE, MAX_PULSE));
  SREG = sreg;
}
