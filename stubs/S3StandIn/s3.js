// S3 stand-in for tests of REPOSITORY_TYPE=Minio: runs s3rver (npm) storing under <dir>, and puts the S3 XML
// namespace s3rver misspells (http://doc.s3.amazonaws.com/2006-03-01/) right, else the Minio client lists nothing;
// listed object keys are URL-encoded when asked (encoding-type=url), as S3 does, since the client decodes them.
// Usage: node s3.js <dir> <port> [address=127.0.0.1]; access key and secret S3RVER/S3RVER.
const S3rver = require('s3rver');
const he = require('he');
const [directory, port, address = '127.0.0.1'] = process.argv.slice(2);
const server = new S3rver({ directory, port: Number(port), address, silent: true });
server.middleware.unshift(async (ctx, next) => {
  await next();
  if (typeof ctx.body !== 'string') return;
  ctx.body = ctx.body.replace('xmlns="http://doc.s3.amazonaws.com/2006-03-01/"', 'xmlns="http://s3.amazonaws.com/doc/2006-03-01/"');
  if (ctx.query['encoding-type'] === 'url')
    ctx.body = ctx.body.replace(/<Key>([^<]*)<\/Key>/g, (_, k) => `<Key>${encodeURIComponent(he.decode(k))}</Key>`);
});
// s3rver's multi-object delete removes keys in parallel, and their empty-folder clean-ups race (ENOENT, HTTP 500).
const deleteObject = server.store.deleteObject.bind(server.store);
server.store.deleteObject = (bucket, key) => deleteObject(bucket, key).catch(e => { if (e.code !== 'ENOENT') throw e; });
server.run().then(a => console.log(`S3 stand-in listening on ${a.address}:${a.port}`));
