#!/bin/sh
# Builds the SecuGen reader driver stand-in: libsgfplib.so beside this script (copied to the outputs by 003's csproj).
cd "$(dirname "$0")" && gcc -shared -fPIC -O2 -std=c99 -D_DEFAULT_SOURCE -o libsgfplib.so sgfplib.c -lm
