#!/usr/bin/env bash
# Builds the jslint4java stand-in into bin/ (ignored by git): the jar, lint.js beside it, and the
# npm package jshint that does the linting. Needs a JDK (javac, jar), node and npm.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin/classes
javac -d bin/classes Main.java
jar cfe bin/jslint4java.jar Main -C bin/classes .
cp lint.js bin/
[ -f bin/node_modules/jshint/package.json ] || npm install --prefix bin --no-audit --no-fund --loglevel=error jshint@2.13.6
