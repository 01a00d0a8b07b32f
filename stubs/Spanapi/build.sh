#!/bin/sh
# Builds the Spanapi stand-in (the Intersoft terminal driver) as libSpanapi.so beside this script.
cd "$(dirname "$0")" && gcc -shared -fPIC -O2 -Wall -o libSpanapi.so spanapi.c
