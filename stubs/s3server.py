# Stand-in for S3 (AWS, Wasabi and Oracle alike): moto's S3 server. Its server imports flask_cors,
# which only Debian's python3-flask-cors serves here, so Debian's packages join the path.
import sys

sys.path.append("/usr/lib/python3/dist-packages")

from moto.server import main

main(sys.argv[1:])
