/* The Servo library's interface, for compiling generated sketches on this machine. */
struct Servo
{
  void attach(int pin) {}
  void write(int angle) {}
};
