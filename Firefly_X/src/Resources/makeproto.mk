
# The rest of the upload Makefile: the sketch and the core are compiled with avr-gcc, linked,
# made into a hex file and uploaded with avrdude to $(FFCOMPORT), or to the device that the
# setting FIREFLY_$(FFCOMPORT) names.
MSG_BEGIN = -------- begin $(FFTARGET) for $(FFMCU) --------
FFVARIANT = $(FFARDUINODIR)/../../variants/$(if $(filter atmega2560 atmega1280,$(FFMCU)),mega,standard)
FFCOREHEADERS = $(dir $(realpath $(FFARDUINODIR)/WMath.cpp))
FFPORT = $(or $(FIREFLY_$(FFCOMPORT)),$(FFCOMPORT))
FFFLAGS = -mmcu=$(FFMCU) -DF_CPU=$(FFF_CPU)UL -DARDUINO=10807 -Os -w -ffunction-sections -fdata-sections \
	-I. -I$(FFARDUINODIR) -I$(FFCOREHEADERS) -I$(FFVARIANT) -I$(FFLIBDIR)/Servo
FFOBJ = $(FFSRC:.c=.o) $(FFCPPSRC:.cpp=.o)

all: begin $(FFTARGET).hex upload

%.o: %.c
	avr-gcc -c $(FFFLAGS) -std=gnu11 $< -o $@

# Debian's core needs DECIMAL_DIG, which gcc-avr 5 gives to C only.
%.o: %.cpp
	avr-g++ -c $(FFFLAGS) -std=gnu++11 -fno-exceptions -fno-threadsafe-statics -DDECIMAL_DIG=__DECIMAL_DIG__ $< -o $@

$(FFTARGET).elf: $(FFOBJ)
	avr-gcc -mmcu=$(FFMCU) -Os -Wl,--gc-sections $(FFOBJ) -lm -o $@

$(FFTARGET).hex: $(FFTARGET).elf
	avr-objcopy -O ihex -R .eeprom $< $@

upload: $(FFTARGET).hex
	avrdude -c $(FFPROGRAMMER) -p $(FFMCU) -P $(FFPORT) -b 115200 -D -U flash:w:$(FFTARGET).hex:i

.PHONY: all begin upload
