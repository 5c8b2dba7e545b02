#!/bin/bash
# Stand-in for the Gitea repository of the game data spreadsheets: makes a bare git repository at
# $1 (branch main) holding stubs/excel/GameData.xlsx, for REMOTE_URL to point at. An existing one
# is kept as it is.
set -e
remote=$1
[ -d "$remote" ] && exit 0
here=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
git init -q --bare -b main "$remote"
git init -q -b main "$work"
cp "$here/excel/GameData.xlsx" "$work/"
git -C "$work" add GameData.xlsx
git -C "$work" -c user.name=stand-in -c user.email=stand-in@localhost commit -qm "game data"
git -C "$work" push -q "$remote" main
rm -rf "$work"
