#!/bin/sh
# Install step of the iTunes stand-in: creates the key HKCU\Software\Apple Computer, Inc.\iTunes
# in Mono's registry, as installing iTunes would, so PhotoStackerController.iTunesIsInstalled()
# finds it. The library itself is the folder named by PHOTOSTACKER_ITUNES_LIBRARY.
mkdir -p "$HOME/.mono/registry/CurrentUser/software/apple computer, inc./itunes"
