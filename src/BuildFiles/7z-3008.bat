#!/bin/sh
:; cd "$(dirname "$0")" || exit 1
:; for d in */; do (cd "$d" && 7z a "../${d%/}.7z" .) || exit 1; done
:; exit 0
@echo off
cd /d "%~dp0"
for /d %%d in (*) do (pushd "%%d" & 7z a "..\%%d.7z" . & popd)
