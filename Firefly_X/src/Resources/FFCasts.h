/* FFCasts.h: the types that sketches made by the Firefly Code Generator use. */
#ifndef FFCASTS_H
#define FFCASTS_H

/* A numeric domain from t0 to t1. */
struct Interval
{
  double t0;
  double t1;
  Interval() : t0(0.0), t1(1.0) {}
  Interval(double _t0, double _t1) : t0(_t0), t1(_t1) {}
};

#endif
