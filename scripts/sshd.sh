#!/usr/bin/env bash
# Starts an SFTP server (Debian's sshd) on 127.0.0.1 for the receipt CSV upload, with its own port, config and host key
# under a folder outside the repo, and a local user with a password (idempotent).
set -e
DIR="${SMART_SSHD_DIR:-/var/tmp/smart-sshd}"
PORT="${SMART_SFTP_PORT:-2222}"
SFTP_USER="${SMART_SFTP_USER:-smartsftp}"
SFTP_PASSWORD="${SMART_SFTP_PASSWORD:-smartsftp}"
mkdir -p "$DIR" /run/sshd
id "$SFTP_USER" >/dev/null 2>&1 || useradd -m -s /bin/sh "$SFTP_USER"
echo "$SFTP_USER:$SFTP_PASSWORD" | chpasswd
[ -f "$DIR/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$DIR/ssh_host_ed25519_key"
cat > "$DIR/sshd_config" <<CONF
ListenAddress 127.0.0.1
Port $PORT
HostKey $DIR/ssh_host_ed25519_key
PidFile $DIR/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
AllowUsers $SFTP_USER
Subsystem sftp internal-sftp
CONF
if ! { [ -f "$DIR/sshd.pid" ] && kill -0 "$(cat "$DIR/sshd.pid")" 2>/dev/null; }; then
  /usr/sbin/sshd -f "$DIR/sshd_config" -E "$DIR/sshd.log"
fi
